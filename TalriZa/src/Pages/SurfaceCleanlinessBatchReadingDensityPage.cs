/*
 * Page type whose constructor only runs its generated component initialization.
 */
namespace TalriZa.Pages
{
	public partial class SurfaceCleanlinessBatchReadingDensityPage : global::Galtadex.Mobile.FreshBasePage
	{
		public SurfaceCleanlinessBatchReadingDensityPage()
		{
			InitializeComponent();
		}
	}
}
