/*
 * Code-behind for a XAML-defined page whose only logic is building its compiled markup at
 * construction.
 */
using TalriZa.Helpers;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurfaceCleanlinessBatchReadingQuadrantPage : Galtadex.Mobile.FreshBasePage
    {
        public SurfaceCleanlinessBatchReadingQuadrantPage()
        {
            // Builds the controls declared in XAML; fields for named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
