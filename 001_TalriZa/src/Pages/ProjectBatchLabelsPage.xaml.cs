using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class ProjectBatchLabelsPage : FreshBasePage
    {
        public ProjectBatchLabelsPage()
        {
            // References RepeaterView to keep the list control in use; tolerates null.
            RepeaterView?.GetType();
            InitializeComponent();
        }
    }
}
