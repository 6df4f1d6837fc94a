// Stand-in for the Support library's ViewPager and PagerAdapter: the pager holds the view of its current
// page (made by the adapter), and tells its listeners when another page is selected.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
    public class ViewPager : ViewGroup
    {
        private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
        private PagerAdapter _adapter;
        private int _currentItem;
        private Java.Lang.Object _currentPage;

        public ViewPager(Context context) : base(context)
        {
        }

        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                DestroyCurrentPage();
                _adapter = value;
                _currentItem = 0;
                ShowCurrentPage();
            }
        }

        public int CurrentItem
        {
            get => _currentItem;
            set => SetCurrentItem(value, true);
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            _listeners.Add(listener);
        }

        /// <summary>
        /// The smoothScroll argument is ignored and the page changes at once, where the real
        /// ViewPager animates. Listeners get OnPageSelected and one OnPageScrolled at offset 0, and
        /// OnPageScrollStateChanged is never called.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0)
            {
                return;
            }
            item = Math.Max(0, Math.Min(_adapter.Count - 1, item));
            if (item == _currentItem && _currentPage != null)
            {
                return;
            }
            // Only the current page lives: it is destroyed before the next is made, whereas the
            // real ViewPager also keeps neighbouring pages.
            DestroyCurrentPage();
            _currentItem = item;
            ShowCurrentPage();
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnPageSelected(item);
                listener.OnPageScrolled(item, 0f, 0);
            }
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0f, 0));
        }

        private void ShowCurrentPage()
        {
            if (_adapter != null && _currentItem < _adapter.Count)
            {
                _currentPage = _adapter.InstantiateItem(this, _currentItem);
            }
        }

        private void DestroyCurrentPage()
        {
            if (_adapter != null && _currentPage != null)
            {
                _adapter.DestroyItem(this, _currentItem, _currentPage);
            }
            _currentPage = null;
        }

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);

            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageSelected(int position);
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; }

            public float PositionOffset { get; }

            public int PositionOffsetPixels { get; }
        }
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);

        public abstract void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object);

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
    }
}
