/*
 * Code-behind for a modal page; its constructor only builds the layout declared in the page's
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;
using TalriZa.Portable.Extensions;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConductivityBatchViewerPage : ModalDonePage
	{
		public ConductivityBatchViewerPage ()
		{
			// Creates the XAML-declared controls, so named elements exist only after this call.
			InitializeComponent ();
		}
	}
}
