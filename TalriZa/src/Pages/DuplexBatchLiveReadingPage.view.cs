using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class DuplexBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Puts the page together from its templates (see LiveReadingLayout): CreateTitleLabel
        /// titles the collect pages, CreateColumnCell heads each column's statistics and
        /// CreateHeaderValueCell shows one statistic.
        /// </summary>
        private void InitializeComponent()
        {
            LiveReadingLayout.Apply(this, new DataTemplate(CreateTitleLabel), new DataTemplate(CreateColumnCell), new DataTemplate(CreateHeaderValueCell));
        }
    }
}
