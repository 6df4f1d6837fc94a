/*
 * Code-behind page whose constructor only builds its XAML-declared layout.
 */
using Xamarin.Forms;

namespace TalriZa.Pages
{
	public partial class StandardReportLogoPage : Galtadex.Mobile.FreshBasePage
	{
		public StandardReportLogoPage()
		{
			InitializeComponent();
		}
	}
}
