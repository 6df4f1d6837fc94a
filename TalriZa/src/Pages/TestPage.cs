/*
 * Builds the page from its XAML layout, then hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Galtadex.Mobile;

namespace TalriZa.Pages
{
	public partial class TestPage : FreshBasePage
	{
		public TestPage()
		{
			InitializeComponent();
			// Only has an effect when the page is shown inside a NavigationPage.
			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
