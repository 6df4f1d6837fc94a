using Xamarin.Forms;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using TalriZa.ViewModels;

namespace TalriZa.Pages
{
	public partial class ProjectLabelsPage : Galtadex.Mobile.FreshBasePage
	{
		public ProjectLabelsPage()
		{
			RepeaterView?.GetType();
			// Named XAML elements such as RepeaterView are assigned only by this call.
			InitializeComponent();
		}
	}
}
