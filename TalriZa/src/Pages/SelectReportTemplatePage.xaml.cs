/*
 * Popup page code-behind whose constructor only loads the layout declared in its XAML.
 */
using Galtadex.Mobile;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class SelectReportTemplatePage : FreshBasePopupPage
    {
        public SelectReportTemplatePage()
            : base()
        {
            // Named XAML elements are unset until this call creates them.
            InitializeComponent();
        }
    }
}
