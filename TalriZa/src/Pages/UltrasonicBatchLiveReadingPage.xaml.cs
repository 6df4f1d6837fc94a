/*
 * Page deriving from FreshBasePage whose constructor only loads its XAML layout.
 */
namespace TalriZa.Pages
{
    public partial class UltrasonicBatchLiveReadingPage : Galtadex.Mobile.FreshBasePage
    {
        public UltrasonicBatchLiveReadingPage()
        {
            InitializeComponent();
        }
    }
}
