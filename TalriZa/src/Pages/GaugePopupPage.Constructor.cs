/*
 * Builds the gauge popup page by loading its compiled XAML layout when constructed.
 */
using Galtadex.Mobile;
using TalriZa.Portable;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GaugePopupPage : FreshBasePopupPage
    {
        public GaugePopupPage()
        {
            // Must run before any code touches controls declared in the XAML, since it creates
            // them.
            InitializeComponent();

            
        }
    }
}
