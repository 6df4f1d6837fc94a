/*
 * Builds the page by loading its XAML layout, which the XamlCompilation attribute compiles ahead
 * of time.
 */
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurfaceCleanlinessBatchReadingQuadrantPage : Galtadex.Mobile.FreshBasePage
	{
		public SurfaceCleanlinessBatchReadingQuadrantPage()
		{
			InitializeComponent();
		}
	}
}
