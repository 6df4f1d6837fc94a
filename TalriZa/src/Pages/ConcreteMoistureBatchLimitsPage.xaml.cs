using Galtadex.Mobile;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConcreteMoistureBatchLimitsPage : FreshBasePage
    {
        public ConcreteMoistureBatchLimitsPage()
        {
            // XAML binds the limits editor to Limits[CONCRETE_MOISTURE] on the binding context.
            InitializeComponent();
        }
    }
}
