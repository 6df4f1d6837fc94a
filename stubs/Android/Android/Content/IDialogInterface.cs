// Stand-in for Android's dialog interfaces: the dialog handed to its listeners, the dismiss listener,
// and the arguments of a button click.
using System;

namespace Android.Content
{
    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>
        /// The button clicked: -1 positive, -2 negative, -3 neutral.
        /// </summary>
        public int Which { get; }
    }
}
