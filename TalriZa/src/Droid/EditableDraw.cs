/*
 * Draws editable overlays onto an Android Canvas, taking coordinates and sizes in one unit and
 * converting them to canvas pixels through a per-point factor given at construction. The canvas, a
 * single reused Paint and that factor are shared by every call, so each call sets the Paint
 * properties it needs before drawing. Images are fitted into a box by the alignment rules; text is
 * placed with its top at the given y, and measurements come back in the caller's unit.
 */
using Android.Graphics;
using TalriZa.Model;
using System;
using SizeF = System.Drawing.SizeF;

namespace TalriZa.Droid
{
    public class EditableDraw : IEditableDraw
    {
        Canvas _canvas;
        Paint _paint;
        float _pixelPerPoint;

        /// <summary>
        /// Multiplies by 2.83465 and then by the per-point factor; e.g. 10 with a factor of 2 gives
        /// 28.3465 × 2 = 56.693 pixels. PixelToMM divides by the same two numbers, so the pair
        /// invert each other.
        /// </summary>
        float MMtoPixel(float value)
        {
            return (value * 2.83465f) * _pixelPerPoint;
        }

        float PixelToMM(float value)
        {
            return value / _pixelPerPoint / 2.83465f;
        }

        public EditableDraw(Canvas canvas, float pixelPerPoint)
        {
            _canvas = canvas;
            _paint = new Android.Graphics.Paint();
            _pixelPerPoint = pixelPerPoint;
        }

        public void DrawImage(float x, float y, float width, float height, byte[] image, TalriZa.Model.ImageAlign horizontal, TalriZa.Model.ImageAlign vertical)
        {
            // An empty array draws nothing and skips the forced collection below.
            if (image.Length > 0)
            {
                using (var bitmap = BitmapFactory.DecodeByteArray(image, 0, image.Length))
                {
                    var targetW = width;
                    var targetH = height;

                    var imgW = bitmap.Width;
                    var imgH = bitmap.Height;

                    var scaleX = width / imgW;
                    var scaleY = height / imgH;

                    // Taking the smaller ratio fits the whole bitmap inside the box. For example,
                    // a 40×20 box and a 200×50 bitmap give scaleX 0.2 and scaleY 0.4, so the scale
                    // is 0.2 and the target is 40×10. With Center vertically, iy is y + 10 − 5 = y
                    // + 5.
                    float scale;
                    if (scaleY < scaleX)
                        scale = scaleY;
                    else
                        scale = scaleX;

                    // An axis set to Resize keeps the full box length, so the image can stretch on
                    // that axis. Every other alignment uses the fitted length.
                    if (horizontal != ImageAlign.Resize)
                        targetW = imgW * scale;
                    if (vertical != ImageAlign.Resize)
                        targetH = imgH * scale;

                    float ix;
                    switch (horizontal)
                    {
                        case ImageAlign.Near:
                        case ImageAlign.Resize:
                            ix = x;
                            break;
                        case ImageAlign.Center:
                            ix = x + width / 2 - targetW / 2;
                            break;
                        case ImageAlign.Far:
                            ix = x + width - targetW;
                            break;
                        default: throw new Exception("Unexpected alignment");
                    }
                    float iy;
                    switch (vertical)
                    {
                        case ImageAlign.Near:
                        case ImageAlign.Resize:
                            iy = y;
                            break;
                        case ImageAlign.Center:
                            iy = y + height / 2 - targetH / 2;
                            break;
                        case ImageAlign.Far:
                            iy = y + height - targetH;
                            break;
                        default: throw new Exception("Unexpected alignment");
                    }

                    // The whole bitmap is the source. Only the destination corners go through
                    // MMtoPixel, since ix, iy and the target sizes are still in the caller's unit.
                    _canvas.DrawBitmap(bitmap, new Rect(0, 0, bitmap.Width, bitmap.Height), new RectF(MMtoPixel(ix), MMtoPixel(iy), MMtoPixel(ix + targetW), MMtoPixel(iy + targetH)), _paint);

                    bitmap.Recycle();

                }
                GC.Collect(int.MaxValue, GCCollectionMode.Forced);
            }
        }

        public void DrawLine(float x1, float y1, float x2, float y2)
        {
            // Every line is stroked 0.25 units wide, whatever was drawn before.
            _paint.StrokeWidth = MMtoPixel(0.25f);
            _canvas.DrawLine(MMtoPixel(x1), MMtoPixel(y1), MMtoPixel(x2), MMtoPixel(y2), _paint);

        }

        public void DrawString(float x, float y, string text, float size)
        {

            // Text size is scaled by the per-point factor alone, without the 2.83465 multiplier
            // used for positions.
            _paint.TextSize = size * _pixelPerPoint;
            var r = new Rect();
            _paint.GetTextBounds(text, 0, text.Length, r);
            // DrawText places text on its baseline, so adding the bounds height moves the glyphs
            // down and puts their top near y.
            _canvas.DrawText(text, MMtoPixel(x), MMtoPixel(y) + r.Height(), _paint);
        }

        public SizeF MeasureString(string text, float size)
        {
            _paint.TextSize = size * _pixelPerPoint;
            var r = new Rect();
            _paint.GetTextBounds(text, 0, text.Length, r);
            // Bounds are in pixels and are converted back, so the caller can compare them with its
            // own coordinates.
            return new SizeF(PixelToMM(r.Width()), PixelToMM(r.Height()));
        }
    }
}
