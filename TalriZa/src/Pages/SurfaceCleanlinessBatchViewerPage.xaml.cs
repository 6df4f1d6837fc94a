/*
 * Code-behind for a page whose layout is declared in XAML and compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurfaceCleanlinessBatchViewerPage : ModalDonePage
    {
        public SurfaceCleanlinessBatchViewerPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
