// Stand-in for Android.Graphics.Canvas: drawing on a bitmap (through SkiaSharp).
using SkiaSharp;

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas _canvas;

        /// <summary>
        /// There is no mutability check here, whereas Android throws IllegalStateException for an
        /// immutable bitmap, such as one BitmapFactory decodes by default.
        /// </summary>
        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.SKBitmap);
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
        {
            _canvas.DrawBitmap(bitmap.SKBitmap, src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : src.ToSKRect(), dst.ToSKRect(), paint?.SKPaint);
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            _canvas.DrawLine(startX, startY, stopX, stopY, paint.SKPaint);
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            _canvas.DrawText(text, x, y, paint.SKPaint);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _canvas.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
