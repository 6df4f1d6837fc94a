using System;
using SkiaSharp;

namespace TalriZa.Helpers
{
	/// <summary>
	/// Photo and gauge image work on encoded image bytes; results are JPEG.
	/// </summary>
	public static class ImageHelper
	{
		const int JpegQuality = 90;

		static byte[] ToJpeg(SKBitmap bitmap)
		{
			using (var image = SKImage.FromBitmap(bitmap))
			using (var data = image.Encode(SKEncodedImageFormat.Jpeg, JpegQuality))
				return data.ToArray();
		}

		/// <summary>
		/// Scales the image down so that its longer side is at most maxSize pixels, keeping its
		/// shape; a smaller image keeps its size.
		/// </summary>
		public static byte[] ResizeImage(byte[] imageData, float maxSize)
		{
			using (var bitmap = SKBitmap.Decode(imageData))
			{
				var scale = Math.Min(1f, maxSize / Math.Max(bitmap.Width, bitmap.Height));
				var info = new SKImageInfo(Math.Max(1, (int)Math.Round(bitmap.Width * scale)), Math.Max(1, (int)Math.Round(bitmap.Height * scale)));
				using (var resized = bitmap.Resize(info, SKFilterQuality.High))
					return ToJpeg(resized);
			}
		}

		/// <summary>
		/// Cuts out the part of the image given in fractions of its width and height (0 to 1).
		/// </summary>
		public static byte[] GetSubImage(byte[] imageData, float x, float y, float width, float height)
		{
			using (var bitmap = SKBitmap.Decode(imageData))
			{
				var left = (int)Math.Round(x * bitmap.Width);
				var top = (int)Math.Round(y * bitmap.Height);
				var rect = new SKRectI(left, top, Math.Min(bitmap.Width, left + Math.Max(1, (int)Math.Round(width * bitmap.Width))), Math.Min(bitmap.Height, top + Math.Max(1, (int)Math.Round(height * bitmap.Height))));
				using (var part = new SKBitmap())
				{
					bitmap.ExtractSubset(part, rect);
					return ToJpeg(part);
				}
			}
		}

		/// <summary>
		/// Decodes a gauge's JPEG of palette indices: the grey level of each pixel is an index into
		/// the 256-entry palette, whose entries are 0xRRGGBB. The result is width by height.
		/// </summary>
		public static SKBitmap DecompressImageToJpeg(byte[] jpegData, uint[] palette, int width, int height)
		{
			using (var indices = SKBitmap.Decode(jpegData))
			{
				var bitmap = new SKBitmap(width, height);
				for (var py = 0; py < height && py < indices.Height; py++)
				{
					for (var px = 0; px < width && px < indices.Width; px++)
					{
						var grey = indices.GetPixel(px, py);
						var index = (grey.Red * 299 + grey.Green * 587 + grey.Blue * 114) / 1000;
						bitmap.SetPixel(px, py, new SKColor(palette[index] | 0xFF000000));
					}
				}
				return bitmap;
			}
		}
	}
}
