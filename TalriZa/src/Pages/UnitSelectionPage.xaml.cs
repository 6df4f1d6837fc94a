/*
 * Code-behind for the unit selection page; its constructor loads the page's XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class UnitSelectionPage
    {
        public UnitSelectionPage()
        {
            InitializeComponent();
        }
    }
}
