using Galtadex.Mobile;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurfaceCleanlinessBatchLimitsPage : FreshBasePage
    {
        public SurfaceCleanlinessBatchLimitsPage()
        {
            // XAML binds the limits editor to Limits[CLEANLINESS] on the binding context.
            InitializeComponent();
        }
    }
}
