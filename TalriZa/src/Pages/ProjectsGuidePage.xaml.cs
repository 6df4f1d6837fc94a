/*
 * Builds a page from its compiled XAML markup and hides the navigation bar whenever a
 * NavigationPage hosts it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Galtadex.Mobile;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectsGuidePage : FreshBasePopupPage 
    {
        #region Constructors

        public ProjectsGuidePage() 
        {
            // Must run first, because the controls declared in the XAML exist only after this
            // call.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        #endregion Constructors

    }
}
