/*
 * Builds the page from its XAML and, each time it appears, sets the statistics grid's font size to
 * 12 when the main page is narrow.
 */
using Xamarin.Forms;

using Galtadex.Mobile;

using TalriZa.Helpers;
using TalriZa.Services;
using TalriZa.PageModels;

namespace TalriZa.Pages
{
    public partial class DryFilmThicknessBatchReadingsPage : FreshBasePage
    {
        public DryFilmThicknessBatchReadingsPage() : base()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // At 320 units wide or less the smaller font applies; wider pages keep whatever size
            // the XAML sets.
            if (Application.Current.MainPage.Width <= 320)
            {
                this.StatisticsGrid.FontSize = 12;
            }
        }
    }
}
