/*
 * Code-behind for a page whose XAML layout is compiled at build time and is built only in the
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchLiveReadingSetupPage : FreshBasePage
    {
        public BatchLiveReadingSetupPage()
        {
            // Builds the XAML-declared controls, so named elements stay null until this call runs.
            InitializeComponent();

        }
    }
}
