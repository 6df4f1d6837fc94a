/*
 * Page whose constructor builds its user interface from its XAML markup.
 */
namespace TalriZa.Pages {
    public partial class AdhesionBatchDetailsPage : global::Galtadex.Mobile.FreshBasePage {
        public AdhesionBatchDetailsPage() {
            // Loads the markup-defined controls.
            this.InitializeComponent();
        }
    }
}
