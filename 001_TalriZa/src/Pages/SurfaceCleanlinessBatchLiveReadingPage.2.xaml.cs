using Galtadex.Mobile;
using TalriZa.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class SurfaceCleanlinessBatchLiveReadingPage : FreshBasePage
    {
    }

}
