/*
 * Code-behind for the licences page; its constructor loads the page's XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class LicencesPage
    {
        public LicencesPage()
        {
            InitializeComponent();
        }
    }
}
