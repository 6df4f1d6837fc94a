/*
 * Carries out one page model's requests. Alerts and prompts are sent through MessagingCenter with
 * the page as sender, and the platform completes their tasks. Pushes onto the page model's own
 * stack go through its CurrentNavigationService, while modals and popups go through
 * FreshNavigation. Each page model pushed is resolved anew from FreshIOC, and
 * FreshPageModelResolver builds its page and passes it the parameter.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galtadex.Mobile
{
    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        /// <summary>
        /// Static, so it holds the latest alert sent by any page model, and CancelAlert from any
        /// page model cancels that one.
        /// </summary>
        private static AlertArguments _openAlert;

        private readonly Page _page;
        private readonly FreshBasePageModelBase _pageModel;

        public PageModelCoreMethods(Page page, FreshBasePageModelBase pageModel)
        {
            _page = page;
            _pageModel = pageModel;
        }

        public bool CanBack { get; set; } = true;

        /// <summary>
        /// Read at each call, so it follows CurrentNavigationService as set after this object was
        /// made, for example by a container's constructor.
        /// </summary>
        private IFreshNavigationService Navigation => _pageModel.CurrentNavigationService;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            // A null accept gives an alert with the cancel button only; its bool result is
            // dropped.
            return DisplayAlert(title, message, null, cancel);
        }

        /// <summary>
        /// Sent the way Xamarin.Forms pages send alerts, for the platform to show and answer.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var alert = new AlertArguments(title, message, accept, cancel);
            _openAlert = alert;
            MessagingCenter.Send(_page, Page.AlertSignalName, alert);
            return alert.Result.Task;
        }

        public void CancelAlert()
        {
            // The awaiting caller sees a cancelled task; TrySetCanceled does nothing if the alert
            // was already answered.
            _openAlert?.Result.TrySetCanceled();
        }

        public async Task<PromptResult> DisplayPrompt(string title, string message, string accept, string cancel, string initialValue)
        {
            var prompt = new PromptArguments(title, message, accept, cancel, null, -1, null, initialValue);
            MessagingCenter.Send(_page, Page.PromptSignalName, prompt);
            var value = await prompt.Result.Task;
            // A null value means cancelled: cancelling gives Ok false with "", while accepting
            // empty text gives Ok true with "".
            return new PromptResult(value != null, value ?? "");
        }

        public async Task PushPageModel<TPageModel, TParameter>(TParameter parameter, bool modal = false, bool animate = true)
            where TPageModel : FreshBasePageModel<TParameter>
        {
            var pageModel = FreshIOC.Container.Resolve<TPageModel>();
            if (modal)
            {
                // A modal push gets its own container, named by a new Guid so that each one
                // registers under a distinct name.
                var container = new FreshNavigationContainer<TPageModel, TParameter>(pageModel, Color.Default, parameter, System.Guid.NewGuid().ToString());
                await PushNewNavigationServiceModal(container, animate);
            }
            else
            {
                // The new page shares this page model's navigation service, so its own pushes go
                // to the same stack.
                var page = FreshPageModelResolver.ResolvePageModel(pageModel, parameter, Navigation);
                await Navigation.PushPage(page, false, animate);
            }
        }

        public void PushPageModelBefore<TPageModel, TParameter>(TParameter parameter)
            where TPageModel : FreshBasePageModel<TParameter>
        {
            var page = FreshPageModelResolver.ResolvePageModel(FreshIOC.Container.Resolve<TPageModel>(), parameter, Navigation);
            // The page goes directly below this page model's page, so that page must be in the
            // stack.
            Navigation.InsertPageBefore(page, _page);
        }

        public Task<FreshBasePageModelBase> PushPageModeDelayed<TPageModel, TParameter>(TParameter parameter)
            where TPageModel : FreshBasePageModel<TParameter>
        {
            var pageModel = FreshIOC.Container.Resolve<TPageModel>();
            // The page is built and Init runs now; the returned page model's CoreMethods add to
            // the same stack's delayed list, so calls can chain.
            Navigation.AddDelayed(FreshPageModelResolver.ResolvePageModel(pageModel, parameter, Navigation));
            return Task.FromResult<FreshBasePageModelBase>(pageModel);
        }

        public Task ShowDelayed(bool animate)
        {
            return Navigation.ShowDelayed(animate);
        }

        public Task PopPageModel(bool modal = false, bool animate = true)
        {
            // With no modal open, a modal pop becomes a pop of this page model's stack.
            if (modal && FreshNavigation.ModalStack.Count > 0)
            {
                return FreshNavigation.PopModal(animate);
            }
            return Navigation.PopPage(animate);
        }

        public async Task PopupPageModel<TPageModel, TParameter>(TParameter parameter)
            where TPageModel : FreshBasePageModel<TParameter>
        {
            var page = FreshPageModelResolver.ResolvePageModel(FreshIOC.Container.Resolve<TPageModel>(), parameter, Navigation);
            // The popup is pushed as a bare modal, with no NavigationPage around it, so it has no
            // navigation bar.
            await FreshNavigation.PushModal(page, true);
        }

        public Task OverlayPageModel<TPageModel, TParameter>(TParameter parameter)
            where TPageModel : FreshBasePageModel<TParameter>
        {
            // An overlay is shown exactly as a popup.
            return PopupPageModel<TPageModel, TParameter>(parameter);
        }

        /// <summary>
        /// Closes this page model's popup, and the popups it was opened over, wherever they stand.
        /// </summary>
        public Task PopPopup()
        {
            // ClosePopup marks this page and any popup pages directly under it, and pops those now
            // on top.
            return FreshNavigation.ClosePopup(_page);
        }

        public Task PushNewNavigationServiceModal(IFreshNavigationService navigationService, bool animate = true)
        {
            // The container's NavigationPage is pushed; FreshNavigation pops close the page models
            // in it.
            return FreshNavigation.PushModal(navigationService.NavigationPage, animate);
        }

        public Task PopModalNavigationService(bool animate = true)
        {
            // Pops whatever modal is on top, not necessarily one this page model pushed.
            return FreshNavigation.PopModal(animate);
        }
    }
}
