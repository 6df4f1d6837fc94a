// Stand-in for Android.Widget's layouts (LinearLayout, RelativeLayout): groups that hold their
// children; their layout parameters are kept, and nothing is laid out.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// The rule is dropped here, while Android keeps it to place the child.
            /// </summary>
            public void AddRule(LayoutRules verb)
            {
            }
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum LayoutRules
    {
        AlignParentBottom = 12,
        CenterHorizontal = 14,
    }
}
