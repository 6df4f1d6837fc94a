using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
	public partial class SurfaceCleanlinessBatchLiveReadingPage : FreshBasePage
	{
		/// <summary>
		/// Loads the XAML templates and lays the page out from them (see LiveReadingLayout).
		/// </summary>
		public SurfaceCleanlinessBatchLiveReadingPage()
		{
			// Must run first so XAML-named elements exist before use.
			InitializeComponent();
			LiveReadingLayout.Apply(this, (DataTemplate)Resources["EmptyDataTemplate"], (DataTemplate)Resources["RowTemplate"], (DataTemplate)Resources["HeaderTemplate"]);
		}
	}
}
