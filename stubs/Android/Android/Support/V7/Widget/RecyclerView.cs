// Stand-in for the Support library's RecyclerView: it holds one child view per item of its adapter,
// laid out on the main thread after the adapter or its data changes. Row holders are kept per view type
// and bound again, as a recycler does.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private readonly RecycledViewPool _pool = new RecycledViewPool();
        private Adapter _adapter;
        private bool _layoutPending;

        public RecyclerView(Context context) : base(context)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Views.Remove(this);
            _adapter = adapter;
            _adapter?.Views.Add(this);
            _holders.Clear();
            RemoveAllViews();
            RequestLayout();
        }

        /// <summary>
        /// Ignored in this stub: the view always holds one child per item in adapter order, where
        /// the real RecyclerView lets the manager place items.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public void SetItemAnimator(ItemAnimator animator)
        {
        }

        public RecycledViewPool GetRecycledViewPool() => _pool;

        /// <summary>
        /// The holder laid out at the position, or null.
        /// </summary>
        public ViewHolder FindViewHolderForAdapterPosition(int position) => _holders.FirstOrDefault(h => h.LayoutPosition == position);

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
                LayOutItems();
            });
        }

        /// <summary>
        /// Binds a child for every item, not only the visible ones as the real RecyclerView does.
        /// </summary>
        private void LayOutItems()
        {
            var spare = _holders.ToList();
            _holders.Clear();
            RemoveAllViews();
            var count = _adapter?.ItemCount ?? 0;
            for (var position = 0; position < count; position++)
            {
                var viewType = _adapter.GetItemViewType(position);
                var holder = spare.FirstOrDefault(h => h.ItemViewType == viewType);
                if (holder != null)
                {
                    spare.Remove(holder);
                }
                else
                {
                    holder = _adapter.OnCreateViewHolder(this, viewType);
                    holder.ItemViewType = viewType;
                }
                holder.LayoutPosition = position;
                _holders.Add(holder);
                _adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal List<RecyclerView> Views { get; } = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public void NotifyDataSetChanged() => Views.ForEach(v => v.RequestLayout());

            /// <summary>
            /// Treated as a full data change, where the real adapter updates only the given range.
            /// </summary>
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => NotifyDataSetChanged();

            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }

            /// <summary>
            /// The position the holder was last laid out at.
            /// </summary>
            public int LayoutPosition { get; internal set; } = -1;

            internal int ItemViewType { get; set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
        }

        public class RecycledViewPool : Java.Lang.Object
        {
            public void SetMaxRecycledViews(int viewType, int max)
            {
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
    }
}
