/*
 * Code-behind for a page whose markup is compiled at build time; its constructor only loads that
 * markup.
 */
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProjectDetailsPage : ModalCancelSavePage
	{
		public ProjectDetailsPage()
		{
			// Builds the elements declared in the XAML, so named elements are usable only after
			// this call.
			InitializeComponent();
		}
	}
}
