/*
 * Code-behind for the ultrasonic batch limits page, compiled with its XAML at build time and
 * adding no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;
using Acr.UserDialogs;
using TalriZa.Portable.Extensions;
using Xamarin.Forms.PlatformConfiguration;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UltrasonicBatchLimitsPage : Galtadex.Mobile.FreshBasePage
    {
        public UltrasonicBatchLimitsPage()
        {
            // Builds the page's declared elements; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
