/*
 * Code-behind for a XAML page whose constructor only builds the markup-defined interface.
 */
namespace TalriZa.Pages {
    
    
    public partial class DisplayedProjectsPage : global::Galtadex.Mobile.FreshBasePage {
        
        public DisplayedProjectsPage() {
            this.InitializeComponent();
        }
    }
}
