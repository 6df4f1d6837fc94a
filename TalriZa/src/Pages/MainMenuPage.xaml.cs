using TalriZa.Portable;
using TalriZa.Portable.Helpers;

using Galtadex.Mobile;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TalriZa.Pages
{
    public partial class MainMenuPage : FreshBasePage
    {
        public MainMenuPage()
        {
            // Builds the menu from MainMenuPage.xaml.
            InitializeComponent();
        }
    }
}
