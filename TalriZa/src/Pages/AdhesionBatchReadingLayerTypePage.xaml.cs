/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads the page's XAML-defined
 * layout.
 */
using Galtadex.Mobile;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	public partial class AdhesionBatchReadingLayerTypePage : FreshBasePage
	{
		public AdhesionBatchReadingLayerTypePage ()
		{
			InitializeComponent ();
		}
	}
}
