/*
 * Xamarin.Forms page code-behind whose layout comes entirely from the paired XAML.
 */
using Galtadex.Mobile;
using TalriZa.Portable.Extensions;
using TalriZa.PageModels;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class BatchReadingDetailsPage : FreshBasePage
    {
        public BatchReadingDetailsPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
