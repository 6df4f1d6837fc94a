/*
 * Code-behind for a compiled XAML page that inherits from ModalDonePage.
 */
namespace TalriZa.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchReadingViewerPage : ModalDonePage
    {
        public BatchReadingViewerPage()
        {
            // Creates the markup's controls.
            this.InitializeComponent();
        }
    }
}
