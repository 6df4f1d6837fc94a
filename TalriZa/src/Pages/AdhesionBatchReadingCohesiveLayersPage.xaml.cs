using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdhesionBatchReadingCohesiveLayersPage : Galtadex.Mobile.FreshBasePage
    {
        public AdhesionBatchReadingCohesiveLayersPage()
        {
            // Loads the XAML list, which binds to CohesiveLayers and SelectedItem.
            InitializeComponent();
        }
    }
}
