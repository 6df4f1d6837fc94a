/*
 * Code-behind for a build-time compiled XAML page whose constructor only loads its markup.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportDetailsPage : FreshBasePage
	{
		public ReportDetailsPage()
		{
			// Builds the controls declared in the XAML, without which the page stays empty.
			InitializeComponent();
		}
	}
}
