using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdhesionBatchReadingCohesivePercentPage : Galtadex.Mobile.FreshBasePage
    {
        public AdhesionBatchReadingCohesivePercentPage()
        {
            // Loads the XAML list, which binds to CohesivePercents and SelectedItem.
            InitializeComponent();
        }
    }
}
