/*
 * A Xamarin.Forms page whose constructor only builds the layout declared in its XAML partial.
 */
using Xamarin.Forms;
using Galtadex.Mobile;
using TalriZa.Portable.Extensions;

namespace TalriZa.Pages
{
    public partial class SurfaceCleanlinessBatchReadingHistogramPage : FreshBasePage
    {
        public SurfaceCleanlinessBatchReadingHistogramPage()
        {
            InitializeComponent();
        }
    }
}
