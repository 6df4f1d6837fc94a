/*
 * Code-behind for a page whose view is built from its compiled XAML, with no other behavior.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportSettingsPage : Galtadex.Mobile.FreshBasePopupPage
    {
        public ReportSettingsPage() {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();            
        }
    }
}
