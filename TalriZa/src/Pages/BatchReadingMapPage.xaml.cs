/*
 * Page code-behind whose constructor only loads its XAML-declared components.
 */
namespace TalriZa.Pages
{
    using Galtadex.Mobile;

    public partial class BatchReadingMapPage : FreshBasePage
    {
        public BatchReadingMapPage()
        {
            this.InitializeComponent();
        }
    }
}
