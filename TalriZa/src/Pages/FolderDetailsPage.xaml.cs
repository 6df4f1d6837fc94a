/*
 * Constructing this modal page loads its layout through the XAML-generated InitializeComponent
 * call.
 */
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class FolderDetailsPage : ModalCancelSavePage
    {
        public FolderDetailsPage()
        {
            InitializeComponent();

        }
    }
}
