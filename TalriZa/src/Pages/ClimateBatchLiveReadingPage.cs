/*
 * Xamarin.Forms page, derived from FreshBasePage, whose constructor only initializes its
 * markup-defined components.
 */
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class ClimateBatchLiveReadingPage : FreshBasePage
    {
        public ClimateBatchLiveReadingPage()
        {
            InitializeComponent();
        }
    }
}
