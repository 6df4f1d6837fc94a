/*
 * A Xamarin.Forms page extending ModalDonePage, built from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdhesionBatchViewerPage : ModalDonePage 
    {
		public AdhesionBatchViewerPage ()
		{
			// Loads the XAML layout; its controls exist only after this call.
			InitializeComponent ();
		}
	}
}
