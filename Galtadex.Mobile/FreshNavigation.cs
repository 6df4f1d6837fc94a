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
                await Remove(e.Modal);
                e.Modal.SendDisappearing();
                TopPage?.SendAppearing();
            };
        }
    }
}
