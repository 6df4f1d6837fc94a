/*
 * Code-behind for a page whose layout is declared in XAML and compiled at build time.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectSectionsPage : FreshBasePage
    {
        public ProjectSectionsPage()
        {
            // Named XAML elements stay unset until this call creates them.
            InitializeComponent();
        }
    }
}
