/*
 * Code-behind for a compiled XAML page whose constructor does nothing beyond building its
 * markup-declared controls.
 */
using Galtadex.Mobile;
using TalriZa.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurfaceProfileBatchLimitsPage : FreshBasePage
    {
        public SurfaceProfileBatchLimitsPage()
        {
            InitializeComponent();
        }
    }
}
