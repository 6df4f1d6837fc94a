/*
 * Xamarin.Forms page whose constructor builds its layout from XAML.
 */
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class SettingsPage : Galtadex.Mobile.FreshBasePage
    {
        #region Constructors and Destructors

        public SettingsPage()
        {
            // Loads the XAML markup; named elements stay null until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
