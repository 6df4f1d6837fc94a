/*
 * Page deriving from ModalCancelSavePage that only loads its XAML layout.
 */
using System.Reflection.Emit;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	public partial class AppearanceBatchNewBatchPage : ModalCancelSavePage
	{
		public	AppearanceBatchNewBatchPage ()
		{
			// Must run before any code uses controls named in the XAML.
			InitializeComponent ();
		}
	}
}
