using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdhesionBatchReadingAdhesivePercentPage : Galtadex.Mobile.FreshBasePage
    {
        public AdhesionBatchReadingAdhesivePercentPage()
        {
            // Loads the XAML list, which binds to AdhesivePercents and SelectedItem.
            InitializeComponent();
        }
    }
}
