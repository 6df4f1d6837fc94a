/*
 * Page subclassing ModalCancelSavePage whose constructor only builds the controls declared in its
 * compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConcreteMoistureBatchNewBatchPage : ModalCancelSavePage
	{
		public ConcreteMoistureBatchNewBatchPage()
		{
			InitializeComponent();
		}
	}
}
