/*
 * Code-behind for a compiled XAML page that derives from FreshBasePage and adds no logic of its
 * own.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportTypesPage : FreshBasePage
    {
        public ExportTypesPage()
        {
            // Builds the page from its XAML, so it must run before any named element is used.
            InitializeComponent();
        }
    }
}
