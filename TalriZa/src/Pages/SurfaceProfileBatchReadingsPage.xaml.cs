/*
 * Loads the page's XAML layout and, each time the page appears, shrinks the statistics font on
 * narrow screens.
 */
using TalriZa.PageModels;
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class SurfaceProfileBatchReadingsPage : FreshBasePage
    {
        public SurfaceProfileBatchReadingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // At a width of 320 or less the font becomes 12; wider screens leave it unchanged.
            if (Application.Current.MainPage.Width <= 320)
            {
                StatisticsGrid.FontSize = 12;
            }
        }
    }
}
