/*
 * Declares a page class whose constructor only loads its XAML-defined layout.
 */
namespace TalriZa.Pages
{
    public partial class BatchLiveReadingPage : global::Galtadex.Mobile.FreshBasePage
    {
        public BatchLiveReadingPage()
        {
            InitializeComponent();
        }
    }
}
