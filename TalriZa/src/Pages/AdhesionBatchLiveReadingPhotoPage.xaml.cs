/*
 * XAML-compiled page code-behind that only loads its markup when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdhesionBatchLiveReadingPhotoPage : Galtadex.Mobile.FreshBasePage
    {
        public AdhesionBatchLiveReadingPhotoPage()
        {
            // Builds the XAML-declared controls, which must exist before any named element is
            // used.
            InitializeComponent();
        }
    }
}
