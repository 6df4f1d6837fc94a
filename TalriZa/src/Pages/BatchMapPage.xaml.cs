/*
 * Code-behind for a XAML page based on FreshBasePage, with its markup compiled at build time.
 */
namespace TalriZa.Pages
{
    using Galtadex.Mobile;
    using Xamarin.Forms;
    using Xamarin.Forms.GoogleMaps;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchMapPage : FreshBasePage
    {
        public BatchMapPage()
        {
            // Builds the controls declared in the page's XAML.
            this.InitializeComponent();
        }
    }
}
