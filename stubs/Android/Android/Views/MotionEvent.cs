// Stand-in for Android.Views.MotionEvent: a touch at a point. A host makes one with Obtain and hands it
// to a view's DispatchTouchEvent.
namespace Android.Views
{
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX() => _x;

        public float GetY() => _y;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaState metaState)
        {
            return new MotionEvent(action, x, y);
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum MetaState
    {
        None = 0,
    }
}
