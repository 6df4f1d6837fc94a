// Stand-in for Android.Widget.OverScroller: a scroll or fling ends at once at its end position (there
// are no animation frames).
using Android.Content;

namespace Android.Widget
{
    public class OverScroller : Java.Lang.Object
    {
        private int _finalY;

        public OverScroller(Context context)
        {
        }

        public bool IsFinished { get; private set; } = true;

        public int CurrY { get; private set; }

        public void StartScroll(int startX, int startY, int dx, int dy)
        {
            CurrY = startY;
            _finalY = startY + dy;
            IsFinished = false;
        }

        public void Fling(int startX, int startY, int velocityX, int velocityY, int minX, int maxX, int minY, int maxY, int overX, int overY)
        {
            CurrY = startY;
            _finalY = System.Math.Max(minY, System.Math.Min(maxY, startY));
            IsFinished = false;
        }

        public void ForceFinished(bool finished)
        {
            IsFinished = finished;
        }

        /// <summary>
        /// Moves to the end position; true while a scroll was still running.
        /// </summary>
        public bool ComputeScrollOffset()
        {
            if (IsFinished)
            {
                return false;
            }
            CurrY = _finalY;
            IsFinished = true;
            return true;
        }
    }
}
