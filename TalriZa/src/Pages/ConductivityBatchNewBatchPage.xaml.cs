/*
 * Code-behind for a XAML-compiled page derived from ModalCancelSavePage; its constructor only
 * builds the page's markup.
 */
using TalriZa.Controls;
using TalriZa.Portable;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConductivityBatchNewBatchPage : ModalCancelSavePage
    {
        public ConductivityBatchNewBatchPage()
        {
            // Builds the elements declared in the page's XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
