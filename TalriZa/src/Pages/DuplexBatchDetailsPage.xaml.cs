/*
 * Code-behind for a compiled XAML page derived from FreshBasePage, defining only its constructor.
 */
using TalriZa.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalriZa.Pages;
using TalriZa.Portable.Extensions;
using Galtadex.Mobile;
using TalriZa.Controls;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DuplexBatchDetailsPage : FreshBasePage
	{
		public DuplexBatchDetailsPage()
		{
			// Loads the XAML markup; named elements stay null until this call runs.
			InitializeComponent();
		}
	}
}
