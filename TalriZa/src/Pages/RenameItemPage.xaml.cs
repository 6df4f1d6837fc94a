/*
 * Code-behind for a compiled-XAML page built on ModalCancelSavePage.
 */
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RenameItemPage : ModalCancelSavePage
	{
		public RenameItemPage()
		{
			// Builds the XAML-declared elements; they are null until this runs.
			InitializeComponent();
		}
	}
}
