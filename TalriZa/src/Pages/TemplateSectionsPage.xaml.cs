/*
 * Code-behind page whose constructor only loads its XAML-declared layout.
 */
using Galtadex.Mobile;

using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class TemplateSectionsPage : FreshBasePage
    {
        public TemplateSectionsPage()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
