/*
 * Page deriving from FreshBasePage, whose constructor just builds its XAML-declared layout.
 */
using Xamarin.Forms;

using Galtadex.Mobile;

namespace TalriZa.Pages
{
	public partial class ClimateBatchDetailsPage : FreshBasePage
	{
		public ClimateBatchDetailsPage()
		{
			InitializeComponent();
		}
	}
}
