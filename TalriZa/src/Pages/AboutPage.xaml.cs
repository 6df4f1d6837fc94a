/*
 * Code-behind for the about page; its constructor only builds the XAML-declared layout.
 */
using Galtadex.Mobile;

namespace TalriZa.Pages
{
    public partial class AboutPage : FreshBasePage
    {
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
