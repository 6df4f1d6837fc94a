/*
 * Code-behind for a XAML page, compiled ahead of time, that only loads its markup.
 */
using TalriZa.Pages;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurfaceCleanlinessBatchDetailsPage : FreshBasePage
    {
        public SurfaceCleanlinessBatchDetailsPage()
        {
            // Builds the controls declared in the XAML; named elements are unset before this runs.
            InitializeComponent();
        }
    }
}
