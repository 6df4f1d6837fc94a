/*
 * Code-behind for a FreshBasePage page whose constructor only loads its compiled XAML layout.
 */
using Galtadex.Mobile;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TalriZa.Portable.Extensions;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DryFilmThicknessBatchLimitsPage : FreshBasePage
    {
        public DryFilmThicknessBatchLimitsPage()
        {
            // Creates the markup's controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
