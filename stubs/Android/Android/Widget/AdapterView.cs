// Stand-in for Android.Widget's adapter views (ListView, GridView): they hold one child view per row of
// their adapter, laid out on the main thread after the adapter or its data changes (as Android does on
// the next frame), and raise ItemClick when a row is clicked.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Widget
{
    public abstract class AdapterView : ViewGroup
    {
        private BaseAdapter _adapter;
        private bool _layoutPending;

        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.Detach(this);
                _adapter = value;
                _adapter?.Attach(this);
                RequestLayout();
            }
        }

        /// <summary>
        /// Clicks a row as a tap does; true when there is an ItemClick handler.
        /// </summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            var click = ItemClick;
            click?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return click != null;
        }

        internal void RequestLayout()
        {
            if (_layoutPending)
            {
                return;
            }
            _layoutPending = true;
            Looper.MainLooper.Enqueue(() =>
            {
                _layoutPending = false;
                LayOutRows();
            });
        }

        private void LayOutRows()
        {
            var old = new View[ChildCount];
            for (var i = 0; i < old.Length; i++)
            {
                old[i] = GetChildAt(i);
            }
            RemoveAllViews();
            var count = _adapter?.Count ?? 0;
            for (var position = 0; position < count; position++)
            {
                AddView(_adapter.GetView(position, position < old.Length ? old[position] : null, this));
            }
            Dialog.ContentChanged(this);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ChoiceMode ChoiceMode { get; set; }

        public int DividerHeight { get; set; }
    }

    public class GridView : AdapterView
    {
        public GridView(Context context) : base(context)
        {
        }

        public void SetNumColumns(int numColumns)
        {
        }

        public void SmoothScrollToPosition(int position)
        {
        }
    }

    public enum ChoiceMode
    {
        Single = 1,
    }
}
