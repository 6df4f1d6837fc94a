/*
 * Xamarin.Forms page based on FreshBasePage whose constructor only builds the layout declared in
 * its XAML.
 */
using Galtadex.Mobile;
using TalriZa.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class BatchPhotosPage : FreshBasePage
	{
        public BatchPhotosPage()
        {
            InitializeComponent();
        }
    }
}
