/*
 * Builds the page's compiled XAML layout and, each time the page appears, shrinks the statistics
 * grid's font on narrow screens.
 */
using TalriZa.Pages;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ConductivityBatchReadingsPage : FreshBasePage
	{
        public ConductivityBatchReadingsPage()
		{
			InitializeComponent ();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A main page 320 units wide or less gets 12-point statistics text; wider pages leave
            // the font size unchanged.
            if (Application.Current.MainPage.Width <= 320)
            {
                StatisticsGrid.FontSize = 12;
            }
        }
    }
}
