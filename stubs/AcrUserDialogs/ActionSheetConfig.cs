// Stand-in for Acr.UserDialogs (not served by any registry): the action sheet's options, built
// fluently as ProjectsPage does.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public class ActionSheetConfig
    {
        internal List<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        internal string CancelText { get; private set; }

        public ActionSheetConfig SetCancel()
        {
            CancelText = "Cancel";
            return this;
        }

        /// <param name="icon">The option's image; a console has no use for it.</param>
        public ActionSheetConfig Add(string text, Action action, string icon)
        {
            Options.Add(new ActionSheetOption(text, action));
            return this;
        }
    }

    internal class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; }

        public Action Action { get; }
    }
}
