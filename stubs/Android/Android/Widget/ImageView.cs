// Stand-in for Android.Widget.ImageView: a view that holds an image (a drawable resource or a bitmap).
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageResource(int resId)
        {
            Drawable = resId == 0 ? null : new Drawable(resId, null);
        }

        public void SetImageBitmap(Bitmap bm)
        {
            Drawable = bm == null ? null : new Drawable(0, bm);
        }
    }
}
