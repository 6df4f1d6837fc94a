// Stand-in for Android.Views.ViewGroup: a view that holds child views, in order.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public abstract class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            // A child that already has a parent is moved here, while Android throws an
            // IllegalStateException for it.
            child.ParentView?.RemoveView(child);
            _children.Add(child);
            child.ParentView = this;
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        public void RemoveView(View view)
        {
            if (_children.Remove(view))
            {
                view.ParentView = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children)
            {
                child.ParentView = null;
            }
            _children.Clear();
        }

        /// <summary>
        /// Empty here, while Android declares it abstract.
        /// </summary>
        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        internal override View Find(Func<View, bool> match)
        {
            var found = base.Find(match);
            for (var i = 0; found == null && i < _children.Count; i++)
            {
                found = _children[i].Find(match);
            }
            return found;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int BottomMargin { get; set; }
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }
    }
}
