// Stand-in for the way Xamarin.Forms.Platform.Android shows a page's alerts, action sheets and prompts:
// as Android dialogs (written to StandIn.Screen and answered like any other dialog). A prompt's text is
// its Input, which a host sets before choosing the accept button. Cancelled (the back button), an alert
// answers false, an action sheet and a prompt null, as on Android.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal static class PopupDialogs
    {
        private static bool _subscribed;

        /// <summary>
        /// Shows the popups of every page from now on; once for the whole run.
        /// </summary>
        public static void Subscribe(Context context)
        {
            if (_subscribed)
            {
                return;
            }
            _subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(context, Page.AlertSignalName, (page, arguments) =>
            {
                var dialog = new PopupDialog(context, arguments.Title + (string.IsNullOrEmpty(arguments.Message) ? "" : ": " + arguments.Message));
                if (arguments.Accept != null)
                {
                    dialog.Add(arguments.Accept, () => arguments.SetResult(true));
                }
                dialog.Add(arguments.Cancel, () => arguments.SetResult(false));
                dialog.Cancelled = () => arguments.SetResult(false);
                // An alert its page cancels goes off the screen.
                arguments.Result.Task.ContinueWith(t => dialog.Dismiss(), TaskContinuationOptions.OnlyOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
                dialog.Show();
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(context, Page.ActionSheetSignalName, (page, arguments) =>
            {
                var dialog = new PopupDialog(context, arguments.Title);
                foreach (var button in arguments.Buttons)
                {
                    dialog.Add(button, () => arguments.SetResult(button));
                }
                if (arguments.Destruction != null)
                {
                    dialog.Add(arguments.Destruction, () => arguments.SetResult(arguments.Destruction));
                }
                if (arguments.Cancel != null)
                {
                    dialog.Add(arguments.Cancel, () => arguments.SetResult(arguments.Cancel));
                }
                dialog.Cancelled = () => arguments.SetResult(null);
                dialog.Show();
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(context, Page.PromptSignalName, (page, arguments) =>
            {
                var dialog = new PopupDialog(context, arguments.Title + (string.IsNullOrEmpty(arguments.Message) ? "" : ": " + arguments.Message)) { Input = arguments.InitialValue ?? "" };
                dialog.Add(arguments.Accept, () => arguments.SetResult(dialog.Input));
                dialog.Add(arguments.Cancel, () => arguments.SetResult(null));
                dialog.Cancelled = () => arguments.SetResult(null);
                dialog.Show();
            });
        }
    }

    /// <summary>
    /// A dialog of buttons, with the text a prompt takes. Not an Android API.
    /// </summary>
    public sealed class PopupDialog : Dialog
    {
        internal PopupDialog(Context context, string title) : base(context)
        {
            Title = title;
        }

        /// <summary>
        /// The text typed into a prompt.
        /// </summary>
        public string Input { get; set; }

        internal void Add(string text, Action chosen)
        {
            Buttons.Add(new Button { Text = text, Which = Buttons.Count, Click = (s, e) => chosen() });
        }
    }
}
