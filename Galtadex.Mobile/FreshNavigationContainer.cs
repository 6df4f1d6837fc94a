/*
 * Wraps a root page in a NavigationPage, registers the wrapper in FreshIOC under its name, and
 * carries out pushes, pops and inserts on that NavigationPage, handing modal pushes to
 * FreshNavigation. Appearing and Disappearing are sent by hand, and only while this NavigationPage
 * is the page on top. Every page popped, one at a time or down to the root, goes through
 * FreshNavigation.Remove before the page left on top is told it appears. AddDelayed collects built
 * pages that ShowDelayed pushes later in one pass.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galtadex.Mobile
{
    /// <summary>
    /// A named stack of pages, shown as the main page or pushed as a modal.
    /// </summary>
    public interface IFreshNavigationService
    {
        string NavigationServiceName { get; }

        Page NavigationPage { get; }

        Task PushPage(Page page, bool modal = false, bool animate = true);

        Task PopPage(bool animate = true);

        void InsertPageBefore(Page page, Page before);

        void AddDelayed(Page page);

        Task ShowDelayed(bool animate);
    }

    /// <summary>
    /// A navigation stack in a NavigationPage, registered in FreshIOC under its name so that others can
    /// push onto it.
    /// </summary>
    public abstract class FreshNavigationContainerBase : IFreshNavigationService
    {
        private readonly NavigationPage _navigationPage;
        private readonly List<Page> _delayed = new List<Page>();

        protected FreshNavigationContainerBase(Page root, Color barColor, string name)
        {
            NavigationServiceName = name;
            _navigationPage = new NavigationPage(root) { BarBackgroundColor = barColor, BarTextColor = Color.White };
            // Popped and PoppedToRoot are both followed, so every page that leaves this stack goes
            // through Popped.
            _navigationPage.Popped += async (s, e) => await Popped(e.Page);
            _navigationPage.PoppedToRoot += async (s, e) =>
            {
                // The PoppedToRootEventArgs cast reaches the whole list of pages popped, not only
                // the one in e.Page.
                foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                {
                    await Popped(page);
                }
            };
            // The root is resolved with a null navigation service, so its page model gets this
            // container here.
            if (root.BindingContext is FreshBasePageModelBase pageModel)
            {
                pageModel.CurrentNavigationService = this;
            }
            FreshIOC.Container.Register<IFreshNavigationService>(this, name);
        }

        public string NavigationServiceName { get; }

        public Page NavigationPage => _navigationPage;

        /// <summary>
        /// True only when this NavigationPage is the top modal or, with no modals, the main page; a
        /// stack covered by a modal changes without sending Appearing or Disappearing.
        /// </summary>
        private bool IsShown => FreshNavigation.TopPage == _navigationPage;

        public async Task PushPage(Page page, bool modal = false, bool animate = true)
        {
            if (modal)
            {
                await FreshNavigation.PushModal(page, animate);
                return;
            }
            // Read before PushAsync, because afterwards CurrentPage is the pushed page.
            var covered = _navigationPage.CurrentPage;
            await _navigationPage.PushAsync(page, animate);
            if (IsShown)
            {
                covered.SendDisappearing();
                page.SendAppearing();
            }
        }

        public async Task PopPage(bool animate = true)
        {
            await _navigationPage.PopAsync(animate);
        }

        public void InsertPageBefore(Page page, Page before)
        {
            _navigationPage.Navigation.InsertPageBefore(page, before);
        }

        public void AddDelayed(Page page)
        {
            _delayed.Add(page);
        }

        /// <summary>
        /// Pushes the pages built by PushPageModeDelayed; only the last of them is shown.
        /// </summary>
        public async Task ShowDelayed(bool animate)
        {
            // The list is copied and cleared before the awaited pushes, so pages added meanwhile
            // wait for the next ShowDelayed.
            var pages = new List<Page>(_delayed);
            _delayed.Clear();
            if (pages.Count == 0)
            {
                return;
            }
            var covered = _navigationPage.CurrentPage;
            foreach (var page in pages)
            {
                // Only the last push can animate: with three pages and animate true, the first two
                // appear instantly and the third slides in.
                await _navigationPage.PushAsync(page, animate && page == pages[pages.Count - 1]);
            }
            // Only the covered page and the last pushed page get events; pages in between never
            // receive Appearing.
            if (IsShown)
            {
                covered.SendDisappearing();
                pages[pages.Count - 1].SendAppearing();
            }
        }

        private async Task Popped(Page page)
        {
            // The page models of the popped page are removed before it is told it disappears.
            await FreshNavigation.Remove(page);
            page.SendDisappearing();
            if (IsShown)
            {
                _navigationPage.CurrentPage.SendAppearing();
            }
        }
    }

    /// <summary>
    /// The root page model's page is resolved with the parameter and its Init run before the
    /// NavigationPage is built around it.
    /// </summary>
    public class FreshNavigationContainer<TPageModel, TParameter> : FreshNavigationContainerBase
        where TPageModel : FreshBasePageModel<TParameter>
    {
        /// <summary>
        /// The page model's page is the root of the stack; a null page model is resolved from FreshIOC.
        /// </summary>
        public FreshNavigationContainer(TPageModel pageModel, Color barColor, TParameter parameter, string name)
            : base(FreshPageModelResolver.ResolvePageModel(pageModel ?? FreshIOC.Container.Resolve<TPageModel>(), parameter, null), barColor, name)
        {
        }
    }
}
