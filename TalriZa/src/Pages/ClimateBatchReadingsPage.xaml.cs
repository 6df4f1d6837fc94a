/*
 * Shows the climate batch readings page from its compiled markup and shrinks the statistics font
 * on narrow screens.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClimateBatchReadingsPage : FreshBasePage
    {
        public ClimateBatchReadingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs at each appearing, reading the main page's width at that moment.
            if (Application.Current.MainPage.Width <= 320)
            {
                StatisticsGrid.FontSize = 12;
            }
        }
    }
}
