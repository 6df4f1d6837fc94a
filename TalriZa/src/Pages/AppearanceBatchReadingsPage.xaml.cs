/*
 * On each appearance, sets the statistics grid's font size to 12 when the app's main page is 320
 * units wide or narrower.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppearanceBatchReadingsPage : FreshBasePage
    {
        public AppearanceBatchReadingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Nothing here resets the size, so once lowered it stays 12.
            if (Application.Current.MainPage.Width <= 320)
            {
                StatisticsGrid.FontSize = 12;
            }
        }
    }
}
