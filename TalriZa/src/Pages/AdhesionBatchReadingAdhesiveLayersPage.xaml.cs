/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time and loaded on
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdhesionBatchReadingAdhesiveLayersPage : Galtadex.Mobile.FreshBasePage
	{
		public AdhesionBatchReadingAdhesiveLayersPage()
		{
			InitializeComponent();
		}
	}
}
