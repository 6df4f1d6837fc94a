/*
 * Code-behind for a modal page based on ModalCancelPage; the only logic is a constructor that
 * builds the page from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.GoogleMaps;
using OxyPlot.Xamarin.Forms;
using TalriZa;
using TalriZa.Portable;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Thickness = Xamarin.Forms.Thickness;
using Color = Xamarin.Forms.Color;
using Galtadex.Mobile;
using TalriZa.Portable.Extensions;

namespace TalriZa.Pages
{
	public partial class GaugeBatchesPage : global::TalriZa.ModalCancelPage
	{
		public GaugeBatchesPage ()
		{
			// Loads the page's XAML, so any later constructor code that touches named elements
			// must come after this call.
			InitializeComponent ();
		}
	}
}
