// Stand-in for Android's DisplayMetrics: the screen of an extra-high density (xhdpi) phone, 360 x 640
// density-independent pixels, 720 x 1280 pixels.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Pixels per density-independent pixel.
        /// </summary>
        public float Density { get; } = 2f;

        public float Ydpi { get; } = 320f;

        public int WidthPixels { get; } = 720;
    }
}
