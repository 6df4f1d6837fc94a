// Stand-in for Android.Graphics.Bitmap and BitmapFactory, over SkiaSharp bitmaps.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap bitmap)
        {
            SKBitmap = bitmap;
        }

        public int Width => SKBitmap.Width;

        public int Height => SKBitmap.Height;

        internal SKBitmap SKBitmap { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        }

        public void Recycle()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SKBitmap.Dispose();
            }
            base.Dispose(disposing);
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config()
            {
            }

            public static readonly Config Argb8888 = new Config();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// The image (PNG, JPEG, ...) in the bytes, or null when they hold none.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using (var stream = new MemoryStream(data, offset, length))
            {
                return Decode(stream);
            }
        }

        internal static Bitmap Decode(Stream stream)
        {
            var bitmap = SKBitmap.Decode(stream);
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}
