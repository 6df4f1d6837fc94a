// Stand-in for Android.Views.GestureDetector's listeners: the gestures a view reacts to.
namespace Android.Views
{
    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// The constructor is private, so this stub never makes a detector, unlike Android, whose
        /// public constructors take a listener.
        /// </summary>
        private GestureDetector()
        {
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;

            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }
}
