using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class UltrasonicBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Puts the page together from its templates (see LiveReadingLayout):
        /// CreateReadingTitleLabel titles the collect pages, CreateColumnCell heads each column's
        /// statistics and CreateHeaderValueCell shows one statistic.
        /// </summary>
        private void InitializeComponent()
        {
            LiveReadingLayout.Apply(this, new DataTemplate(CreateReadingTitleLabel), new DataTemplate(CreateColumnCell), new DataTemplate(CreateHeaderValueCell));
        }
    }
}
