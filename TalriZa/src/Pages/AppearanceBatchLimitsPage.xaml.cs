/*
 * Page code-behind whose constructor only loads its XAML-declared layout.
 */
namespace TalriZa.Pages {
    public partial class AppearanceBatchLimitsPage : global::Galtadex.Mobile.FreshBasePage {
        public AppearanceBatchLimitsPage() {
            InitializeComponent();
        }
    }
}
