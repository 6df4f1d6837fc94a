/*
 * Maps OxyPlot's drawing calls onto one PDFsharp XGraphics for a page. Every coordinate passes
 * through ToPage using the current viewport; SetViewport pushes a viewport and RestoreViewport
 * pops it, so the two calls must pair up. Pens scale with the viewport's mean scale, and fonts
 * scale with its vertical scale only when ScaleFont is off. MeasureText converts back into
 * viewport units, so layout code sees sizes in the units it draws in. Clipping uses XGraphics Save
 * and Restore: SetClip and SetRoundedClip keep at most one saved state, tracked by _clipped, while
 * DrawText and DrawClippedText restore their own. A static resolver supplies font files to
 * PDFsharp when no other resolver is installed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace OxyPlot
{
    /// <summary>
    /// Draws OxyPlot models and report items onto a PDFsharp page. SetViewport maps a rectangle of
    /// the page, given in points, onto a canvas of its own units; line widths follow those units,
    /// font sizes too unless scaleFont is set, when they stay in points.
    /// </summary>
    public class PdfRenderContextEx : RenderContextBase, IPDFRenderContext
    {
        private class Viewport
        {
            /// <summary>
            /// Page offset of the viewport's origin, and page units per viewport unit on each axis.
            /// </summary>
            public double X, Y, ScaleX, ScaleY;
            public bool ScaleFont;
        }

        private readonly XGraphics _graphics;
        /// <summary>
        /// Earlier viewports, restored in reverse order. RestoreViewport on an empty stack throws.
        /// </summary>
        private readonly Stack<Viewport> _viewports = new Stack<Viewport>();
        /// <summary>
        /// Starts as the identity mapping, with page points in and page points out.
        /// </summary>
        private Viewport _viewport = new Viewport { ScaleX = 1, ScaleY = 1, ScaleFont = true };
        /// <summary>
        /// True when SetClip or SetRoundedClip left a saved state that ResetClip must restore.
        /// </summary>
        private bool _clipped;

        static PdfRenderContextEx()
        {
            // Set once per process, and only if no resolver was set first.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new SystemFontResolver();
        }

        public PdfRenderContextEx(OxyColor background, PdfPage page)
        {
            _graphics = XGraphics.FromPdfPage(page);
            RendersToScreen = false;
            // Paints the whole page when the background is visible. A transparent background
            // leaves the page as it is.
            if (background.IsVisible())
                _graphics.DrawRectangle(ToBrush(background), 0, 0, page.Width.Point, page.Height.Point);
        }

        public void SetViewport(double x, double y, double width, double height, double newWidth, double newHeight, bool scaleFont = true)
        {
            _viewports.Push(_viewport);
            // Each scale is page size over canvas size: SetViewport(50, 100, 200, 100, 400, 200)
            // gives 0.5 on both axes, so canvas point (40, 20) lands at page point (70, 110).
            _viewport = new Viewport { X = x, Y = y, ScaleX = width / newWidth, ScaleY = height / newHeight, ScaleFont = scaleFont };
        }

        public void RestoreViewport()
        {
            _viewport = _viewports.Pop();
        }

        /// <summary>
        /// A pen has one width, so line widths use the mean of the two scales.
        /// </summary>
        private double Scale => (_viewport.ScaleX + _viewport.ScaleY) / 2;

        private XPoint ToPage(ScreenPoint p) => new XPoint(_viewport.X + p.X * _viewport.ScaleX, _viewport.Y + p.Y * _viewport.ScaleY);

        private XPoint[] ToPage(IList<ScreenPoint> points) => points.Select(ToPage).ToArray();

        /// <summary>
        /// The rectangle is built from its two converted corners, so the viewport scale applies to
        /// both its position and its size.
        /// </summary>
        private XRect ToPage(OxyRect r) => new XRect(ToPage(new ScreenPoint(r.Left, r.Top)), ToPage(new ScreenPoint(r.Right, r.Bottom)));

        private static XColor ToColor(OxyColor c) => XColor.FromArgb(c.A, c.R, c.G, c.B);

        /// <summary>
        /// Returns null for an invisible colour, which the draw calls treat as no fill.
        /// </summary>
        private static XBrush ToBrush(OxyColor c) => c.IsVisible() ? new XSolidBrush(ToColor(c)) : null;

        private XPen ToPen(OxyColor c, double thickness, double[] dashArray = null, LineJoin lineJoin = LineJoin.Miter)
        {
            // No pen for an invisible colour or a width of zero or less. A caller with neither a
            // pen nor a brush draws nothing.
            if (!c.IsVisible() || thickness <= 0)
                return null;
            var pen = new XPen(ToColor(c), thickness * Scale);
            // Joins other than Round or Bevel become Miter.
            pen.LineJoin = lineJoin == LineJoin.Round ? XLineJoin.Round : lineJoin == LineJoin.Bevel ? XLineJoin.Bevel : XLineJoin.Miter;
            if (dashArray != null && dashArray.Length > 0)
                pen.DashPattern = dashArray;
            return pen;
        }

        private XFont ToFont(string fontFamily, double fontSize, double fontWeight, bool strikeOut = false)
        {
            // Weights from bold upward draw bold and all others regular. Italic is never requested
            // here.
            var style = fontWeight >= FontWeights.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular;
            if (strikeOut)
                style |= XFontStyleEx.Strikeout;
            // A null family falls back to Arial, which the resolver below maps to its own faces
            // like any other family.
            return new XFont(fontFamily ?? "Arial", _viewport.ScaleFont ? fontSize : fontSize * _viewport.ScaleY, style);
        }

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            var pen = ToPen(stroke, thickness, dashArray, lineJoin);
            // A line needs at least two points.
            if (pen != null && points.Count > 1)
                _graphics.DrawLines(pen, ToPage(points));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            var pen = ToPen(stroke, thickness, dashArray, lineJoin);
            var brush = ToBrush(fill);
            if ((pen != null || brush != null) && points.Count > 1)
                _graphics.DrawPolygon(pen, brush, ToPage(points), XFillMode.Winding);
        }

        public override void DrawRectangle(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            var pen = ToPen(stroke, thickness);
            var brush = ToBrush(fill);
            if (pen != null || brush != null)
                _graphics.DrawRectangle(pen, brush, ToPage(rect));
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            var pen = ToPen(stroke, thickness);
            var brush = ToBrush(fill);
            if (pen != null || brush != null)
                _graphics.DrawEllipse(pen, brush, ToPage(rect));
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            DrawText(p, text, fill, fontFamily, fontSize, fontWeight, rotate, false, halign, valign, maxSize);
        }

        /// <summary>
        /// The point is the text's anchor, placed by the alignments; the text turns about it by
        /// rotate degrees. A maxSize cuts the text off at that size.
        /// </summary>
        public void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, bool strikeOut, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible())
                return;

            var font = ToFont(fontFamily, fontSize, fontWeight, strikeOut);
            // Measured with the already-scaled font, so the size is in page units.
            var size = _graphics.MeasureString(text, font);
            var width = size.Width;
            var height = size.Height;
            if (maxSize.HasValue)
            {
                // maxSize arrives in viewport units and is converted to page units before it
                // limits the size.
                width = Math.Min(width, maxSize.Value.Width * _viewport.ScaleX);
                height = Math.Min(height, maxSize.Value.Height * _viewport.ScaleY);
            }

            var anchor = ToPage(p);
            // Offsets from the anchor to the text's top-left corner: right alignment of a string
            // 60 wide starts it 60 to the left.
            var x = halign == HorizontalAlignment.Center ? -width / 2 : halign == HorizontalAlignment.Right ? -width : 0;
            var y = valign == VerticalAlignment.Middle ? -height / 2 : valign == VerticalAlignment.Bottom ? -height : 0;

            // The transform and clip are undone at the end, so later drawing is unaffected.
            var state = _graphics.Save();
            // Translating to the anchor before rotating makes the text turn about the anchor, not
            // about the page origin.
            _graphics.TranslateTransform(anchor.X, anchor.Y);
            if (rotate != 0)
                _graphics.RotateTransform(rotate);
            if (maxSize.HasValue)
                _graphics.IntersectClip(new XRect(x, y, width, height));
            _graphics.DrawString(text, font, ToBrush(fill), new XRect(x, y, size.Width, size.Height), XStringFormats.TopLeft);
            _graphics.Restore(state);
        }

        public void DrawClippedText(OxyRect clippingRectangle, ScreenPoint p, string text, OxyColor fill, string fontFamily = null, double fontSize = 10, double fontWeight = 500, double rotate = 0, bool strikeout = false, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Top, OxySize? maxSize = null)
        {
            var state = _graphics.Save();
            // The clip rectangle is given in viewport units. Its own Save and Restore keep it from
            // outliving the call, nested inside any clip that SetClip made.
            _graphics.IntersectClip(ToPage(clippingRectangle));
            DrawText(p, text, fill, fontFamily, fontSize, fontWeight, rotate, strikeout, horizontalAlignment, verticalAlignment, maxSize);
            _graphics.Restore(state);
        }

        /// <summary>
        /// The size is in the current viewport's units.
        /// </summary>
        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            var size = _graphics.MeasureString(text, ToFont(fontFamily, fontSize, fontWeight));
            // Divided by the scales so callers get viewport units: with ScaleFont on and a scale
            // of 0.5, a string 20 points wide measures 40.
            return new OxySize(size.Width / _viewport.ScaleX, size.Height / _viewport.ScaleY);
        }

        private static XImage ToImage(byte[] data) => XImage.FromStream(new MemoryStream(data));

        public override void DrawImage(OxyImage source, double srcX, double srcY, double srcWidth, double srcHeight, double destX, double destY, double destWidth, double destHeight, double opacity, bool interpolate)
        {
            // The whole image is drawn into the destination rectangle, converted to page units.
            _graphics.DrawImage(ToImage(source.GetData()), ToPage(new OxyRect(destX, destY, destWidth, destHeight)));
        }

        public void DrawImage(OxyImageRaw source, double destX, double destY, double destWidth, double destHeight, double opacity, bool interpolate)
        {
            _graphics.DrawImage(ToImage(source.GetData()), ToPage(new OxyRect(destX, destY, destWidth, destHeight)));
        }

        /// <summary>
        /// Draws the first page of a PDF document into the rectangle.
        /// </summary>
        public void DrawPdf(byte[] data, double destX, double destY, double destWidth, double destHeight)
        {
            using (var form = XPdfForm.FromStream(new MemoryStream(data)))
                _graphics.DrawImage(form, ToPage(new OxyRect(destX, destY, destWidth, destHeight)));
        }

        /// <summary>
        /// The size of the first page of a PDF document, in points.
        /// </summary>
        public OxySize MeasurePdf(byte[] data)
        {
            using (var form = XPdfForm.FromStream(new MemoryStream(data)))
                return new OxySize(form.PointWidth, form.PointHeight);
        }

        public override bool SetClip(OxyRect rect)
        {
            // Any earlier clip is dropped first, so at most one saved state is pending. The new
            // clip is then intersected with whatever clip the graphics already had.
            ResetClip();
            _graphics.Save();
            _clipped = true;
            _graphics.IntersectClip(ToPage(rect));
            // Always reports success.
            return true;
        }

        public bool SetRoundedClip(OxyRect rect, float rx, float ry)
        {
            ResetClip();
            _graphics.Save();
            _clipped = true;
            var path = new XGraphicsPath();
            var r = ToPage(rect);
            // The path takes each corner's full ellipse size, so each radius is doubled, then
            // scaled to page units on its own axis.
            path.AddRoundedRectangle(r.X, r.Y, r.Width, r.Height, 2 * rx * _viewport.ScaleX, 2 * ry * _viewport.ScaleY);
            _graphics.IntersectClip(path);
            return true;
        }

        public override void ResetClip()
        {
            // Restore without a state undoes the most recent Save, which is the one the clip
            // methods made when nothing else has saved since.
            if (_clipped)
                _graphics.Restore();
            _clipped = false;
        }

        /// <summary>
        /// PDFsharp finds no fonts by itself outside Windows: every family is drawn with the
        /// system's sans-serif face (Roboto on Android, DejaVu Sans on Linux), and embedded.
        /// </summary>
        private class SystemFontResolver : IFontResolver
        {
            private static readonly string[][] Faces =
            {
                new[] { "/system/fonts/Roboto-Regular.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf" },
                new[] { "/system/fonts/Roboto-Bold.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf" },
                new[] { "/system/fonts/Roboto-Italic.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Oblique.ttf" },
                new[] { "/system/fonts/Roboto-BoldItalic.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-BoldOblique.ttf" },
            };

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                // Face names are indexes into Faces: bold adds 1 and italic adds 2, so bold italic
                // is "3". The family name is ignored.
                return new FontResolverInfo(((bold ? 1 : 0) + (italic ? 2 : 0)).ToString());
            }

            public byte[] GetFont(string faceName)
            {
                // Uses the first listed file that exists, trying the Android path before the Linux
                // one. When neither exists, First throws.
                return File.ReadAllBytes(Faces[int.Parse(faceName)].First(File.Exists));
            }
        }
    }
}
