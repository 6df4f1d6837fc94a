/*
 * Code-behind for a XAML page whose constructor only loads its markup layout.
 */
using Galtadex.Mobile;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	public partial class AdhesionBatchReadingPhotoPage : FreshBasePage
	{
		public AdhesionBatchReadingPhotoPage()
		{
			InitializeComponent();
		}
	}
}
