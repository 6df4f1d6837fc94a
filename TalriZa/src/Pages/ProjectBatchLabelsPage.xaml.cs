/*
 * Xamarin.Forms page code-behind whose constructor just builds the layout declared in XAML.
 */
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class ProjectBatchLabelsPage : FreshBasePage
    {
        public ProjectBatchLabelsPage()
        {
            InitializeComponent();
        }
    }
}
