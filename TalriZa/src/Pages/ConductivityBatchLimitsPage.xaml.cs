/*
 * Code-behind for another compiled-XAML page deriving from FreshBasePage, set up the same way.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;
using TalriZa.Controls;
using TalriZa.Portable.Extensions;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConductivityBatchLimitsPage : Galtadex.Mobile.FreshBasePage
	{
		public ConductivityBatchLimitsPage ()
		{
			// Named XAML elements stay null until this call builds the view.
			InitializeComponent ();
		}
	}
}
