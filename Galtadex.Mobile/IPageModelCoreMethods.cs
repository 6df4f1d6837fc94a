using System.Threading.Tasks;

namespace Galtadex.Mobile
{
    /// <summary>
    /// What a page model does to the navigation and to the user, through the page and the
    /// navigation container it belongs to.
    /// </summary>
    public interface IPageModelCoreMethods
    {
        /// <summary>
        /// False makes the back button do nothing on this page model's page.
        /// </summary>
        bool CanBack { get; set; }

        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        /// <summary>
        /// Dismisses the alert that is open, as if cancelled.
        /// </summary>
        void CancelAlert();

        /// <summary>
        /// Asks for a line of text; null when cancelled.
        /// </summary>
        Task<PromptResult> DisplayPrompt(string title, string message, string accept, string cancel, string initialValue);

        Task PushPageModel<TPageModel, TParameter>(TParameter parameter, bool modal = false, bool animate = true)
            where TPageModel : FreshBasePageModel<TParameter>;

        /// <summary>
        /// Puts a page below this one in the same stack without showing it; back reaches it later.
        /// </summary>
        void PushPageModelBefore<TPageModel, TParameter>(TParameter parameter)
            where TPageModel : FreshBasePageModel<TParameter>;

        /// <summary>
        /// Builds a page on top of this one without showing it yet, and returns its page model, whose
        /// own CoreMethods add the next page (it comes back as the base type, so one variable can hold
        /// the page models of a whole stack); ShowDelayed shows them all.
        /// </summary>
        Task<FreshBasePageModelBase> PushPageModeDelayed<TPageModel, TParameter>(TParameter parameter)
            where TPageModel : FreshBasePageModel<TParameter>;

        Task ShowDelayed(bool animate);

        Task PopPageModel(bool modal = false, bool animate = true);

        /// <summary>
        /// Shows a page model's page as a popup over everything, and returns once it is shown.
        /// </summary>
        Task PopupPageModel<TPageModel, TParameter>(TParameter parameter)
            where TPageModel : FreshBasePageModel<TParameter>;

        /// <summary>
        /// Shows a help page over everything.
        /// </summary>
        Task OverlayPageModel<TPageModel, TParameter>(TParameter parameter)
            where TPageModel : FreshBasePageModel<TParameter>;

        Task PopPopup();

        Task PushNewNavigationServiceModal(IFreshNavigationService navigationService, bool animate = true);

        Task PopModalNavigationService(bool animate = true);
    }

    /// <summary>
    /// The answer to a prompt: Ok when it was accepted, with the text entered.
    /// </summary>
    public class PromptResult
    {
        public PromptResult(bool ok, string value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }

        public string Value { get; }
    }
}
