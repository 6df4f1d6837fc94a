/*
 * Shrinks the statistics grid's font to 12 whenever the page appears while the main page is at
 * most 320 wide.
 */
namespace TalriZa.Pages
{
	public partial class UltrasonicBatchReadingsPage : global::Galtadex.Mobile.FreshBasePage
	{
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			if (global::Xamarin.Forms.Application.Current.MainPage.Width <= 320.0) {
				this.StatisticsGrid.FontSize = 12.0;
			}
		}
	}
}
