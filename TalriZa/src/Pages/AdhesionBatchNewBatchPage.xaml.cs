/*
 * Code-behind whose constructor only builds the page from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages {
	public partial class AdhesionBatchNewBatchPage : ModalCancelSavePage {
		public AdhesionBatchNewBatchPage() {
			// Creates the controls declared in the paired XAML markup.
			InitializeComponent();
		}
	}
}
