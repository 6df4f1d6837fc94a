/*
 * Code-behind page whose constructor only builds the layout declared in its XAML.
 */
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class DryFilmThicknessBatchLiveReadingPage : FreshBasePage
    {
        public DryFilmThicknessBatchLiveReadingPage()
        {
            // Loads the XAML so its named controls exist before anything uses them.
            InitializeComponent();
        }
    }
}
