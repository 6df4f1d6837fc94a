// Stand-in for the Support library's GestureDetectorCompat and ViewCompat: a touch going down is a
// down, a touch coming up a single tap (the stand-in tracks no movement, so no scroll or fling).
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
    public sealed class GestureDetectorCompat : Java.Lang.Object
    {
        private readonly GestureDetector.IOnGestureListener _listener;

        public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener)
        {
            _listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            return e.Action == MotionEventActions.Down ? _listener.OnDown(e) : _listener.OnSingleTapUp(e);
        }
    }

    public static class ViewCompat
    {
        public static void PostInvalidateOnAnimation(Android.Views.View view)
        {
            view.Invalidate();
        }
    }
}
