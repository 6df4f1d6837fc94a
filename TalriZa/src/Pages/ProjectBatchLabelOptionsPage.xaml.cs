/*
 * Code-behind for a XAML page whose constructor only loads the declared layout.
 */
using Xamarin.Forms;
using Galtadex.Mobile;

namespace TalriZa.Pages
{
    public partial class ProjectBatchLabelOptionsPage : FreshBasePage
    {
        public ProjectBatchLabelOptionsPage()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
