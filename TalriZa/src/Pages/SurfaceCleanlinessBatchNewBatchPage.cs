/*
 * A modal cancel/save page whose constructor only builds the layout declared in its markup.
 */
using TalriZa.Behaviors;
using TalriZa.PageModels;
using TalriZa.Portable.Extensions;
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class SurfaceCleanlinessBatchNewBatchPage : ModalCancelSavePage
    {
        public SurfaceCleanlinessBatchNewBatchPage()
        {
            // Creates the controls declared in the page's XAML, so it must run before any of them
            // are used.
            InitializeComponent();
        }
    }
}
