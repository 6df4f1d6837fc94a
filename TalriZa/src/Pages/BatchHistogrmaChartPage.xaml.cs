/*
 * Code-behind for a page deriving from FreshBasePage, whose constructor only loads its XAML
 * layout.
 */
using Xamarin.Forms;
using Galtadex.Mobile;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class BatchHistogramChartPage : FreshBasePage
    {
        #region Public Constructors

        public BatchHistogramChartPage()
        {
            // Must run first, since XAML-named elements stay null until it completes.
            InitializeComponent();
        }
        #endregion Public Constructors
    }
}
