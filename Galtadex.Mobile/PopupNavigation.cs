using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galtadex.Mobile
{
    /// <summary>
    /// Popup pages shown over the app, on the app's modal stack as PopupPageModel shows them.
    /// </summary>
    public static class PopupNavigation
    {
        public static Task PushPopupAsync(this INavigation navigation, FreshBasePopupPage page, bool animate = true)
        {
            return FreshNavigation.PushModal(page, animate);
        }

        /// <summary>
        /// Closes the popup on top; nothing happens when the page on top is no popup.
        /// </summary>
        public static Task PopAsync(bool animate = true)
        {
            return FreshNavigation.ModalStack.LastOrDefault() is FreshBasePopupPage ? FreshNavigation.PopModal(animate) : Task.CompletedTask;
        }
    }
}
