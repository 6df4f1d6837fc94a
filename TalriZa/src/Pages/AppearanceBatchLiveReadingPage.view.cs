using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class AppearanceBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Puts the page together from its templates (see LiveReadingLayout): LoadTitleTemplate
        /// titles the collect pages, LoadColumnTemplate heads each column's statistics and
        /// LoadHeaderValueTemplate shows one statistic.
        /// </summary>
        private void InitializeComponent()
        {
            LiveReadingLayout.Apply(this, new DataTemplate(LoadTitleTemplate), new DataTemplate(LoadColumnTemplate), new DataTemplate(LoadHeaderValueTemplate));
        }
    }
}
