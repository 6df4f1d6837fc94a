/*
 * Code-behind for a compiled XAML page; the constructor only builds its markup-declared controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurfaceProfileBatchDetailsPage : FreshBasePage
    {
        public SurfaceProfileBatchDetailsPage()
        {
            InitializeComponent();
        }
    }
}
