/*
 * Code-behind for the ultrasonic batch details page; its only work is building the layout declared
 * in XAML.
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
    public partial class UltrasonicBatchDetailsPage : FreshBasePage
    {
        public UltrasonicBatchDetailsPage ()
        {
            // Creates the XAML-declared controls, so they exist only after this call.
            InitializeComponent();
        }
    }
}
