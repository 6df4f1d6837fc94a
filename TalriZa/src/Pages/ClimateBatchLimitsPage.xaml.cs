/*
 * Code-behind for a XAML page built on FreshBasePage, whose constructor only loads the page's
 * markup.
 */
using TalriZa.Pages;
namespace TalriZa.Pages
{
    public partial class ClimateBatchLimitsPage : global::Galtadex.Mobile.FreshBasePage
    {
        public ClimateBatchLimitsPage()
        {
            InitializeComponent();
        }
    }
}
