/*
 * Code-behind for a ModalDonePage subclass whose layout comes from build-time compiled XAML.
 */
using Galtadex.Mobile;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdhesionBatchNewLiveReadingPage : ModalDonePage
    {
        public AdhesionBatchNewLiveReadingPage()
        {
            // Builds the XAML-declared controls, which stay unset until this runs.
            InitializeComponent();
        }
    }
}
