// Stand-in for Android.Widget.TextView: a view that holds a text.
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public GravityFlags Gravity { get; set; }

        public void SetSingleLine(bool singleLine)
        {
        }

        /// <summary>
        /// The colour is dropped here, unlike Android.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }
    }
}
