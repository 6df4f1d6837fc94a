/*
 * Code-behind for a FreshBasePage page that adds no logic beyond loading its compiled XAML layout.
 */
using Galtadex.Mobile;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TalriZa.Portable.Extensions;
using TalriZa.Behaviors;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DryFilmThicknessBatchDetailsPage : FreshBasePage
    {
        public DryFilmThicknessBatchDetailsPage()
        {
            // Builds the XAML-declared controls, so it must run before any named element is
            // touched.
            InitializeComponent();
        }
    }
}
