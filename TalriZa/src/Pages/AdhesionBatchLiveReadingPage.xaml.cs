using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Galtadex.Mobile;
using TalriZa.Portable.Extensions;


using Acr.UserDialogs;

namespace TalriZa.Pages
{
    /// <summary>
    /// Class which defines a Adhesion batch live reading page
    /// </summary>
    public partial class AdhesionBatchLiveReadingPage : FreshBasePage
	{
		/// <summary>
		/// Parameterless, so the page can be created without arguments; the page's behaviour comes
		/// from its layout and base class.
		/// </summary>
		public AdhesionBatchLiveReadingPage ()
		{
			// Builds the XAML layout; named elements are null until this call returns, so access
			// them only after it.
			InitializeComponent ();
			LiveReadingLayout.Apply(this, (DataTemplate)Resources["resultHeadingTemplate"], (DataTemplate)Resources["resultHeadingTemplateNoButton"], (DataTemplate)Resources["resultTemplate"]);

			// The pull-off test starts from here (MeasureCommand).
			var measureItem = new ToolbarItem { Order = ToolbarItemOrder.Primary, Priority = 0, Text = "Measure".Translate() };
			measureItem.SetBinding(MenuItem.CommandProperty, new Binding("MeasureCommand"));
			MenuItems.Add(measureItem);
		}
	}
}
