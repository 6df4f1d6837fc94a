/*
 * Code-behind for a XAML page whose constructor only loads the layout declared in its markup.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlFilePath("D:\\Projects\\Software\\TalriZa-cross\\App\\source\\TalriZa\\TalriZa\\Pages\\Batch\\Thickness\\SurfaceProfile\\SurfaceProfileBatchLiveReadingPage.xaml")]
    public partial class SurfaceProfileBatchLiveReadingPage : FreshBasePage
    {
        public SurfaceProfileBatchLiveReadingPage()
        {
            // Builds the XAML-declared controls, so named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
