/*
 * Page deriving from FreshBasePage, whose constructor only calls InitializeComponent.
 */
namespace TalriZa.Pages
{
	public partial class BatchSecondaryReadingsPage : Galtadex.Mobile.FreshBasePage
	{
		public BatchSecondaryReadingsPage() => InitializeComponent();
	}
}
