using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class MessageDetailsPage
    {
        /// <summary>
        /// The list of the message's items; InitializeComponent makes it, and the constructor then
        /// gives it the full row template.
        /// </summary>
        private MycoSafeListView ListView;

        /// <summary>
        /// A plain row for a message item (its time over its text) that the list starts with.
        /// </summary>
        private object LoadMessageItemTemplate()
        {
            var time = new MycoLabel { Margin = new Thickness(10, 5, 10, 0), FontAttributes = FontAttributes.Bold, FontSize = 14 };
            time.SetBinding(Label.TextProperty, new Binding("Time"));

            var text = new MycoLabel { Margin = new Thickness(10, 0, 10, 10), FontSize = 12, WordWrap = true };
            text.SetBinding(Label.TextProperty, new Binding("Text"));

            return new ViewCell { View = new StackLayout { Spacing = 0, Children = { time, text } } };
        }
    }
}
