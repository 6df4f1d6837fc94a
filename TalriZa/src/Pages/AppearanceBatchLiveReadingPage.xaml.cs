/*
 * Page whose constructor only builds the interface declared in its XAML markup.
 */
namespace TalriZa.Pages
{
    public partial class AppearanceBatchLiveReadingPage : Galtadex.Mobile.FreshBasePage
    {
        public AppearanceBatchLiveReadingPage()
            : base()
        {
            InitializeComponent();
        }
    }
}
