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

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(src.SKBitmap.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.High : SKFilterQuality.None));
        }

        /// <summary>
        /// Writes the bitmap to the stream as a JPEG or PNG file (the quality counts for JPEG).
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(SKBitmap))
            using (var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
            {
                if (data == null)
                {
                    return false;
                }
                data.SaveTo(stream);
                return true;
            }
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

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat()
            {
            }

            public static readonly CompressFormat Jpeg = new CompressFormat();

            public static readonly CompressFormat Png = new CompressFormat();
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

        /// <summary>
        /// The image in the file, or null when it holds none (or there is no such file).
        /// </summary>
        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
            {
                return null;
            }
            using (var stream = File.OpenRead(pathName))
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
