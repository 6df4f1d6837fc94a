using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    /// <summary>
    ///   Page, which contains of PlaceholderEditor Galtadex.Mobile.
    /// </summary>
    public partial class MessageItemPage
    {
        public MessageItemPage()
        {
            // Builds the XAML; note text and both commands bind to BindingContext.
            this.InitializeComponent();
        }
    }
}
