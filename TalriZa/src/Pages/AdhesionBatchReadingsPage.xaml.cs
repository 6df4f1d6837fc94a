/*
 * Code-behind for a compiled-XAML page that, each time it appears, drops the statistics grid font
 * to 12 when the main page is at most 320 units wide.
 */
using TalriZa.Helpers;
using TalriZa.Portable;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AdhesionBatchReadingsPage : FreshBasePage
  {
    #region Constructors

    public AdhesionBatchReadingsPage()
    {
      InitializeComponent();
    }

    #endregion

    #region Overrides

    protected override void OnAppearing()
    {
      base.OnAppearing();

      if (Application.Current.MainPage.Width <= 320)
      {
        // Screens wider than 320 keep the XAML-defined font size.
        StatisticsGrid.FontSize = 12;
      }
    }

    #endregion
  }
}
