/*
 * Code-behind for a XAML-defined page deriving from ModalCancelSavePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TalriZa.Pages
{
	public partial class DuplexBatchNewBatchPage : ModalCancelSavePage
	{
		
		public DuplexBatchNewBatchPage ()
		{
			// Builds the controls declared in the page's XAML markup.
			InitializeComponent ();
		}
	}
}
