// Stand-in for Android.Animation.ValueAnimator: started, it reports its values on the main thread, from
// the first to the last, one per frame with no time between (there are no frames to wait for).
using System;
using Android.OS;

namespace Android.Animation
{
    public class ValueAnimator : Java.Lang.Object
    {
        private int[] _values;

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { _values = values };

        public ValueAnimator SetDuration(long duration) => this;

        public void Start()
        {
            foreach (var value in _values)
            {
                Looper.MainLooper.Enqueue(() =>
                {
                    AnimatedValue = value;
                    Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
                });
            }
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }
}
