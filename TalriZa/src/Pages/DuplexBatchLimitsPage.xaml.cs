using Galtadex.Mobile;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DuplexBatchLimitsPage : FreshBasePage
    {
        public DuplexBatchLimitsPage()
        {
            // XAML binds the limits editors to Limits[COATING_THICKNESS] and Limits[ZINC_THICKNESS].
            InitializeComponent();
        }
    }
}
