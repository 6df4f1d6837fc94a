using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galtadex.Mobile
{
    /// <summary>
    /// The application's modal stack, and the Appearing and Disappearing that the platform would send
    /// when pages are pushed and popped; page models follow those. A modal popped in any way (the
    /// back button included) closes the page models in it.
    /// </summary>
    internal static class FreshNavigation
    {
        private static Application _watched;

        /// <summary>
        /// Popups being closed that other pages still cover.
        /// </summary>
        private static readonly HashSet<Page> Closing = new HashSet<Page>();

        public static IReadOnlyList<Page> ModalStack => Application.Current?.MainPage?.Navigation.ModalStack ?? new List<Page>();

        /// <summary>
        /// The page the user sees: the top modal, else the main page.
        /// </summary>
        public static Page TopPage => ModalStack.LastOrDefault() ?? Application.Current?.MainPage;

        public static async Task PushModal(Page page, bool animate)
        {
            Watch();
            var covered = TopPage;
            await Application.Current.MainPage.Navigation.PushModalAsync(page, animate);
            covered?.SendDisappearing();
            page.SendAppearing();
        }

        public static Task PopModal(bool animate)
        {
            Watch();
            return Application.Current.MainPage.Navigation.PopModalAsync(animate);
        }

        /// <summary>
        /// Closes a popup and the popups right under it, which it was opened over: now those on top,
        /// the others as soon as the pages over them are closed.
        /// </summary>
        public static Task ClosePopup(Page popup)
        {
            var stack = ModalStack.ToList();
            for (var i = stack.IndexOf(popup); i >= 0 && (stack[i] == popup || stack[i] is FreshBasePopupPage); i--)
            {
                Closing.Add(stack[i]);
            }
            return PopClosing();
        }

        private static async Task PopClosing()
        {
            while (ModalStack.LastOrDefault() is Page top && Closing.Remove(top))
            {
                await PopModal(true);
            }
        }

        /// <summary>
        /// Marks a page that has left its stack, and every page inside it, as removed.
        /// </summary>
        public static async Task Remove(Page page)
        {
            switch (page)
            {
                case NavigationPage navigationPage:
                    foreach (var child in navigationPage.Navigation.NavigationStack.ToList())
                    {
                        await Remove(child);
                    }
                    break;
                case TabbedPage tabbedPage:
                    foreach (var child in tabbedPage.Children.ToList())
                    {
                        await Remove(child);
                    }
                    break;
            }
            if (page.BindingContext is FreshBasePageModelBase pageModel && pageModel.CurrentPage == page)
            {
                await pageModel.Remove();
            }
        }

        private static void Watch()
        {
            var application = Application.Current;
            if (application == null || application == _watched)
            {
                return;
            }
            _watched = application;
            application.ModalPopped += async (s, e) =>
            {
                Closing.Remove(e.Modal);
                await Remove(e.Modal);
                e.Modal.SendDisappearing();
                TopPage?.SendAppearing();
                await PopClosing();
            };
        }
    }
}
