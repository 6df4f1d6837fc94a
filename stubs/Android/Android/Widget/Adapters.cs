// Stand-in for Android.Widget's adapters: the rows an adapter view shows. A change of the data makes
// the views that show it lay out their rows again.
using System.Collections.Generic;
using Android.Views;

namespace Android.Widget
{
    public abstract class BaseAdapter : Java.Lang.Object
    {
        private readonly List<AdapterView> _views = new List<AdapterView>();

        public abstract int Count { get; }

        public virtual Java.Lang.Object GetItem(int position) => null;

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            foreach (var view in _views.ToArray())
            {
                view.RequestLayout();
            }
        }

        internal void Attach(AdapterView view) => _views.Add(view);

        internal void Detach(AdapterView view) => _views.Remove(view);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }
}
