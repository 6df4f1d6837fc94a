/*
 * Code-behind for a page whose view is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalriZa.Portable.Extensions;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConductivityBatchDetailsPage : Galtadex.Mobile.FreshBasePage
	{
		public ConductivityBatchDetailsPage ()
		{
			InitializeComponent ();
		}
	}
}
