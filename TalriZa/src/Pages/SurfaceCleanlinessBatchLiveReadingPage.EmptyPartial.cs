using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class SurfaceCleanlinessBatchLiveReadingPage : FreshBasePage
    {
    }

}
