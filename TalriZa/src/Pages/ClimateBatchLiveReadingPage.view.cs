using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class ClimateBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Puts the page together from its templates (see LiveReadingLayout): CreateTitleTemplate
        /// titles the collect pages, CreateColumnTemplate heads each column's statistics and
        /// CreateReadingTemplate shows one statistic.
        /// </summary>
        private void InitializeComponent()
        {
            LiveReadingLayout.Apply(this, CreateTitleTemplate(), CreateColumnTemplate(), CreateReadingTemplate());
        }
    }
}
