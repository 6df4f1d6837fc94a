/*
 * Popup page code-behind whose constructor only loads its XAML-defined layout.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TalriZa.Pages
{
	public partial class FilePopupPage : FreshBasePopupPage
	{
		public FilePopupPage()
		{
			this.InitializeComponent();
		}
	}
}
