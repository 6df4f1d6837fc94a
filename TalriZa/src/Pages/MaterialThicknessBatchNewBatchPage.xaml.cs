/*
 * Page deriving from ModalCancelSavePage whose only added code loads its XAML layout.
 */
namespace TalriZa.Pages
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class MaterialThicknessBatchNewBatchPage : ModalCancelSavePage
	{
		/// <summary>
		/// InitializeComponent, generated from the paired XAML, builds the page's declared
		/// controls.
		/// </summary>
		public MaterialThicknessBatchNewBatchPage() => this.InitializeComponent();
	}
}
