/*
 * Code-behind whose constructor only builds the controls declared in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class AdhesionBatchLiveReadingPullChartPage : Galtadex.Mobile.FreshBasePage
	{
		public AdhesionBatchLiveReadingPullChartPage()
		{
            InitializeComponent();
		}
	}
}
