// Stand-in for Android.Graphics.Matrix: a transform the PDF renderer may be given (null is the page's
// own scale).
namespace Android.Graphics
{
    public class Matrix : Java.Lang.Object
    {
        private Matrix()
        {
        }
    }
}
