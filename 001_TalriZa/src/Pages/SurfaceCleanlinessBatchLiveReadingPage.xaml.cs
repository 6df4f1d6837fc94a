using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
	public partial class SurfaceCleanlinessBatchLiveReadingPage : FreshBasePage
	{
		/// <summary>
		/// Code-behind only loads the XAML layout; behaviour lives elsewhere.
		/// </summary>
		public SurfaceCleanlinessBatchLiveReadingPage()
		{
			// Must run first so XAML-named elements exist before use.
			InitializeComponent();
		}
	}
}
