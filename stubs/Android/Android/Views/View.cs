// Stand-in for Android.Views.View: a view that holds its state (id, tag, text of subclasses, scroll,
// measured size, visibility) and raises clicks and touches. Nothing is drawn; Invalidate asks for no
// frame.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private const int MeasuredSizeMask = 0x00ffffff;

        private int _measuredWidth;
        private int _measuredHeight;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public Context Context { get; }

        public int Id { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public float Alpha { get; set; } = 1f;

        public bool LongClickable { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int PaddingLeft => 0;

        public int PaddingRight => 0;

        public int ScrollY { get; set; }

        public int MeasuredWidth => _measuredWidth & MeasuredSizeMask;

        /// <summary>
        /// The view's background: a colour or a drawable resource (0 for none).
        /// </summary>
        internal object Background { get; private set; }

        internal ViewGroup ParentView { get; set; }

        public View FindViewById(int id) => Find(v => v.Id == id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewWithTag(Java.Lang.Object tag) => Find(v => v.Tag != null && v.Tag.Equals(tag));

        internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            _measuredWidth = measuredWidth;
            _measuredHeight = measuredHeight;
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public void Invalidate()
        {
        }

        public virtual void ComputeScroll()
        {
        }

        public void ScrollTo(int x, int y)
        {
            ScrollY = y;
        }

        public void ScrollBy(int x, int y)
        {
            ScrollTo(0, ScrollY + y);
        }

        public void SetBackgroundColor(Color color)
        {
            Background = color;
        }

        public void SetBackgroundResource(int resid)
        {
            Background = resid;
        }

        public void PlaySoundEffect(SoundEffects soundConstant)
        {
        }

        /// <summary>
        /// Clicks the view as a tap does; true when it has a click handler.
        /// </summary>
        public bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        /// <summary>
        /// Hands a touch to the view: first to its Touch handlers, then to OnTouchEvent.
        /// </summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var touch = Touch;
            if (touch != null)
            {
                var args = new TouchEventArgs(true, e);
                touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// A touch that ends on a clickable view clicks it.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (Click != null)
            {
                if (e.Action == MotionEventActions.Up)
                {
                    PerformClick();
                }
                return true;
            }
            return false;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        /// <summary>
        /// Android's measure specs: a size in the low 30 bits, a mode in the top two.
        /// </summary>
        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
        }
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }

    public enum ViewStates
    {
        Visible = 0,
        Gone = 8,
    }

    public enum SoundEffects
    {
        Click = 0,
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17,
    }
}
