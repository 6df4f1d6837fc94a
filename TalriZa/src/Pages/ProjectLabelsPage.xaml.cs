/*
 * Xamarin.Forms page whose constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;

namespace TalriZa.Pages
{
	public partial class ProjectLabelsPage : Galtadex.Mobile.FreshBasePage
	{
		public ProjectLabelsPage()
		{
			InitializeComponent();
		}
	}
}
