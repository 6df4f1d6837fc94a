/*
 * Code-behind for a page whose visual layout is declared in XAML.
 */
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class ConductivityBatchLiveReadingPage : Galtadex.Mobile.FreshBasePage
    {
        public ConductivityBatchLiveReadingPage()
        {
            // Builds the XAML-declared elements; named controls are unusable before this runs.
            InitializeComponent();
        }
    }
}
