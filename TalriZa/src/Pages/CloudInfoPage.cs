/*
 * Code-behind for a Xamarin.Forms page whose constructor only builds its XAML-declared layout.
 */
using Galtadex.Mobile;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class CloudInfoPage : FreshBasePage
    {
        public CloudInfoPage()
        {
            InitializeComponent();
        }
    }
}
