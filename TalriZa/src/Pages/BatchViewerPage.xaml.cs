/*
 * Page deriving from ModalDonePage, whose constructor just builds its XAML-declared layout.
 */
using Xamarin.Forms;

namespace TalriZa.Pages
{
	public partial class BatchViewerPage : ModalDonePage
	{
		public BatchViewerPage ()
		{
			InitializeComponent ();
		}
	}
}
