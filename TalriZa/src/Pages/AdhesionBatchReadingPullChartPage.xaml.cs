using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class AdhesionBatchReadingPullChartPage : Galtadex.Mobile.FreshBasePage
    {
        public AdhesionBatchReadingPullChartPage()
        {
            // Loads the XAML layout, whose bindings read from the binding context.
            InitializeComponent();
        }
    }
}
