/*
 * Page code-behind whose constructor only builds the controls declared in its XAML.
 */
namespace TalriZa.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class AppearanceBatchDetailsPage : Galtadex.Mobile.FreshBasePage
    {
        public AppearanceBatchDetailsPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
