/*
 * Code-behind for a Xamarin.Forms page that loads its XAML when constructed and, each time it
 * appears, shrinks the statistics font on narrow screens.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DuplexBatchReadingsPage : FreshBasePage
    {
        public DuplexBatchReadingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The width comes from the app's main page, not this page; at 320 or less the font
            // becomes 12, and nothing here sets it back.
            if (Application.Current.MainPage.Width <= 320)
            {
                //smaller statistics font if small width
                this.StatisticsGrid.FontSize = 12;
            }
        }
    }
}
