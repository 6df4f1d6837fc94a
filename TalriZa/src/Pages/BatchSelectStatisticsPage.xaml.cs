/*
 * Code-behind for a build-compiled XAML page based on FreshBasePage; its only work is loading its
 * markup.
 */
namespace TalriZa.Pages
{
    using Galtadex.Mobile;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchSelectStatisticsPage : FreshBasePage
    {
        public BatchSelectStatisticsPage()
        {
            // Builds the controls declared in the page's XAML, so named elements stay null until
            // this runs.
            InitializeComponent();
        }
    }
}
