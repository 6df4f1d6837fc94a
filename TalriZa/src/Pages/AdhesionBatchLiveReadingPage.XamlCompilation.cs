using TalriZa.Models;
using TalriZa.PageModels;
using TalriZa.Portable.Helpers;
using TalriZa.Portable.Services;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdhesionBatchLiveReadingPage : FreshBasePage
    {
    }
}
