// Stand-in for Android's dialogs: a dialog that shows is written to StandIn.Screen (its title, the rows
// of its lists, its buttons), again when its rows change, and is answered by StandIn.DialogAnswer, or
// by a host through Choose or Cancel. Hide takes a dialog off the screen without dismissing it, as on
// Android; a button or Cancel dismisses it. Call Choose and Cancel on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly object _lock = new object();
        private static readonly List<Dialog> _showing = new List<Dialog>();
        private string _lastText;

        internal Dialog(Context context)
        {
        }

        /// <summary>
        /// The dialogs on the screen, the last shown last. Not an Android API.
        /// </summary>
        public static IReadOnlyList<Dialog> Showing
        {
            get
            {
                lock (_lock)
                {
                    return _showing.ToList();
                }
            }
        }

        /// <summary>
        /// The title. Not an Android API.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// What the user can pick: the rows of the dialog's lists, then its buttons. Not an Android
        /// API.
        /// </summary>
        public IReadOnlyList<string> Choices => Rows().Select(r => r.Text).Concat(Buttons.Select(b => b.Text)).ToList();

        internal View ContentView { get; set; }

        internal List<Button> Buttons { get; } = new List<Button>();

        internal IDialogInterfaceOnDismissListener DismissListener { get; set; }

        public void Show()
        {
            lock (_lock)
            {
                if (_showing.Contains(this))
                {
                    return;
                }
                _showing.Add(this);
            }
            _lastText = null;
            Changed();
        }

        public void Hide()
        {
            lock (_lock)
            {
                _showing.Remove(this);
            }
        }

        /// <summary>
        /// Backs out of the dialog, as the back button does: it is dismissed.
        /// </summary>
        public void Cancel()
        {
            Cancelled?.Invoke();
            Dismiss();
        }

        /// <summary>
        /// Told when the dialog is cancelled (the back button), not when a choice dismisses it.
        /// </summary>
        internal Action Cancelled { get; set; }

        /// <summary>
        /// Picks a row of the dialog's lists or a button, by its text; false when there is none.
        /// Not an Android API.
        /// </summary>
        public bool Choose(string text)
        {
            var row = Rows().FirstOrDefault(r => r.Text == text);
            if (row.List != null)
            {
                row.List.PerformItemClick(row.View, row.Position, row.Position);
                return true;
            }
            var button = Buttons.FirstOrDefault(b => b.Text == text);
            if (button != null)
            {
                button.Click?.Invoke(this, new DialogClickEventArgs(button.Which));
                Dismiss();
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            var text = new StringBuilder("[dialog] " + Title);
            foreach (var row in Rows())
            {
                text.Append(Environment.NewLine + "  - " + row.Text);
            }
            foreach (var button in Buttons)
            {
                text.Append(Environment.NewLine + "  [" + button.Text + "]");
            }
            return text.ToString();
        }

        internal void Dismiss()
        {
            lock (_lock)
            {
                _showing.Remove(this);
            }
            DismissListener?.OnDismiss(this);
        }

        /// <summary>
        /// Tells the dialog showing the view (if any) that its rows have changed.
        /// </summary>
        internal static void ContentChanged(View view)
        {
            var root = view;
            while (root.ParentView != null)
            {
                root = root.ParentView;
            }
            Showing.FirstOrDefault(d => d.ContentView == root)?.Changed();
        }

        private void Changed()
        {
            var text = ToString();
            if (text != _lastText)
            {
                _lastText = text;
                StandIn.Screen.WriteLine(text);
            }
            var answer = StandIn.DialogAnswer?.Invoke(this);
            if (answer != null)
            {
                Choose(answer);
            }
        }

        private IEnumerable<(AdapterView List, View View, int Position, string Text)> Rows()
        {
            foreach (var list in Descendants(ContentView).OfType<AdapterView>())
            {
                for (var i = 0; i < list.ChildCount; i++)
                {
                    var row = list.GetChildAt(i);
                    var label = Descendants(row).OfType<TextView>().FirstOrDefault();
                    yield return (list, row, i, label?.Text ?? "");
                }
            }
        }

        private static IEnumerable<View> Descendants(View view)
        {
            if (view == null)
            {
                yield break;
            }
            yield return view;
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Descendants(group.GetChildAt(i)))
                    {
                        yield return child;
                    }
                }
            }
        }

        internal sealed class Button
        {
            public string Text;
            public int Which;
            public EventHandler<DialogClickEventArgs> Click;
        }
    }

    public class AlertDialog : Dialog
    {
        private AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.ContentView = view;
                return this;
            }

            /// <summary>
            /// A button labelled with a string resource; clicking it dismisses the dialog.
            /// </summary>
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                var entry = ResourceTable.Find(textId);
                var text = (entry == null ? null : ResourceTable.GetValue(entry)) ?? textId.ToString();
                _dialog.Buttons.Add(new Button { Text = text, Which = -2, Click = handler });
                return this;
            }

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener onDismissListener)
            {
                _dialog.DismissListener = onDismissListener;
                return this;
            }

            public AlertDialog Create() => _dialog;
        }
    }
}
