// Stand-in for Android.Graphics.Typeface and its styles.
namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object
    {
        private Typeface()
        {
        }
    }

    public enum TypefaceStyle
    {
        Bold = 1,
    }
}
