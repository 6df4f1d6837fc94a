/*
 * Code-behind for a XAML page whose constructor only loads the controls declared in markup.
 */
namespace TalriZa.Pages
{
    using Galtadex.Mobile;
    using Xamarin.Forms.Xaml;

    public partial class BatchHistogramChartColumnPage : FreshBasePage
    {
        public BatchHistogramChartColumnPage()
        {
            this.InitializeComponent();
        }
    }
}
