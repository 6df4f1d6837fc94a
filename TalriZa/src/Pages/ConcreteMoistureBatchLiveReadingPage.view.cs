using Galtadex.Mobile;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class ConcreteMoistureBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Puts the page together from its templates (see LiveReadingLayout): CreateTitleTemplate
        /// titles the collect pages, CreateColumnTemplate heads each column's statistics and
        /// CreateReadingTemplate shows one statistic. Its page model can also save the previewed
        /// reading by hand (ManualLogCommand).
        /// </summary>
        private void InitializeComponent()
        {
            LiveReadingLayout.Apply(this, CreateTitleTemplate(), CreateColumnTemplate(), CreateReadingTemplate());

            var saveReadingItem = new ToolbarItem { Order = ToolbarItemOrder.Primary, Priority = 0, Text = "ManualLog".Translate() };
            saveReadingItem.SetBinding(MenuItem.CommandProperty, new Binding("ManualLogCommand"));
            MenuItems.Add(saveReadingItem);
        }
    }
}
