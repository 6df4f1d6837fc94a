/*
 * Shows the surface cleanliness batch readings page and shrinks the statistics font on narrow
 * screens.
 */
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class SurfaceCleanlinessBatchReadingsPage : FreshBasePage
    {
        public SurfaceCleanlinessBatchReadingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Checked at each appearing, against the main page's current width.
            if (Application.Current.MainPage.Width <= 320)
            {
                StatisticsGrid.FontSize = 12;
            }
        }
    }
}
