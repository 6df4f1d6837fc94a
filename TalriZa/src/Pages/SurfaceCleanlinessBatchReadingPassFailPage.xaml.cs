/*
 * Code-behind page; its constructor only builds the layout declared in XAML.
 */
using Xamarin.Forms;
using Galtadex.Mobile;

namespace TalriZa.Pages
{
    public partial class SurfaceCleanlinessBatchReadingPassFailPage : FreshBasePage
    {
        public SurfaceCleanlinessBatchReadingPassFailPage()
        {
            // Named XAML controls stay null until this runs.
            InitializeComponent();
        }
    }
}
