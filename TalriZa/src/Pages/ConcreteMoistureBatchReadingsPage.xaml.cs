/*
 * Builds the XAML layout when constructed and, each time the page appears, sets StatisticsGrid's
 * font size to 12 when the main page is narrow.
 */
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConcreteMoistureBatchReadingsPage : FreshBasePage
    {
        public ConcreteMoistureBatchReadingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A width of exactly 320 counts as narrow; wider screens leave the font size
            // unchanged.
            if (Application.Current.MainPage.Width <= 320)
            {
                StatisticsGrid.FontSize = 12;
            }
        }
    }
}
