/*
 * Page code-behind derived from FreshBasePage; its constructor only loads the layout declared in
 * XAML.
 */
using TalriZa.Mobile;
using Galtadex.Mobile;
using OxyPlot;
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	public partial class ConcreteMoistureBatchLiveReadingPage : FreshBasePage
	{
		public ConcreteMoistureBatchLiveReadingPage()
		{
			// Builds the XAML-declared controls; without this call the page shows nothing.
			InitializeComponent();
		}
	}
}
