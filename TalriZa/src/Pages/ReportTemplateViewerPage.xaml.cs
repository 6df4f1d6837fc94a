/*
 * Code-behind for a page compiled from its XAML at build time; construction only loads that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportTemplateViewerPage : ModalCancelTwoOptionPage
    {
        public ReportTemplateViewerPage()
        {
            // Without this call, none of the XAML-defined content is created.
            InitializeComponent();
        }
    }
}
