/*
 * Page built on ModalCancelSavePage; its constructor only loads the XAML-declared content.
 */
namespace TalriZa.Pages {
    
    public partial class MaterialVelocityBatchNewBatchPage : TalriZa.ModalCancelSavePage {
        
        public MaterialVelocityBatchNewBatchPage() {
            this.InitializeComponent();
        }
    }
}
