/*
 * Code-behind for a XAML page whose constructor only loads its markup-defined UI.
 */
namespace TalriZa.Pages {
	public partial class ReportPreviewPage : global::Galtadex.Mobile.FreshBasePage {
		public ReportPreviewPage() {
			InitializeComponent();
		}
	}
}
