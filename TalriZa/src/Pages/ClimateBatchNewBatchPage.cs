/*
 * Partial modal page whose constructor only builds its generated component tree.
 */
namespace TalriZa.Pages {
    public partial class ClimateBatchNewBatchPage : ModalCancelSavePage {
        public ClimateBatchNewBatchPage() {
            this.InitializeComponent();
        }
    }
}
