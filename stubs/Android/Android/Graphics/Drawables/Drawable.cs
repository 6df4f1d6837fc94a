// Stand-in for Android's Drawable: what an image view shows, a drawable resource or a bitmap.
namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(int resourceId, Bitmap bitmap)
        {
            ResourceId = resourceId;
            Bitmap = bitmap;
        }

        /// <summary>
        /// The drawable resource shown, or 0 for a bitmap.
        /// </summary>
        internal int ResourceId { get; }

        internal Bitmap Bitmap { get; }
    }
}
