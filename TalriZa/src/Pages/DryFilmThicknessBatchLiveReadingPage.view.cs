using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class DryFilmThicknessBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Puts the page together from its templates (see LiveReadingLayout):
        /// CreateGroupHeaderTemplate titles the collect pages, CreateColumnCellTemplate heads each
        /// column's statistics and CreateHeaderValueCellTemplate shows one statistic.
        /// </summary>
        private void InitializeComponent()
        {
            LiveReadingLayout.Apply(this, CreateGroupHeaderTemplate(), CreateColumnCellTemplate(), CreateHeaderValueCellTemplate());
        }
    }
}
