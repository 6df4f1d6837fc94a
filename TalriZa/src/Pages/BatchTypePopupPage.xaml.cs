/*
 * Code-behind for a XAML page; its constructor only builds the markup-defined layout.
 */
using Acr.UserDialogs;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class BatchTypePopupPage
    {
        public BatchTypePopupPage()
        {
            // Named XAML elements stay null until this generated call has run.
            InitializeComponent();
        }
    }
}
