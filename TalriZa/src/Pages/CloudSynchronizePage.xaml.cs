/*
 * Code-behind for a compiled XAML page that builds its declared controls when constructed.
 */
using TalriZa.Portable.Extensions;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloudSynchronizePage : FreshBasePage
    {
        public CloudSynchronizePage()
        {
            // Loads the XAML-declared controls; named elements stay null if this call is skipped.
            InitializeComponent();
        }
    }
}
