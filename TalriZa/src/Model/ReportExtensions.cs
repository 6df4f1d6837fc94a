/*
 * Extension methods that turn System.Drawing alignments, rectangles and colours into their OxyPlot
 * equivalents for the PDF rendering code.
 */
using OxyPlot;
using System.Drawing;

namespace TalriZa.Model
{
    public static class ReportExtensions
    {
        public static HorizontalAlignment ToHorizontalAlignment(this StringAlignment alignment)
        {
            // Near maps to left and Far to right. Any value not listed falls back to left, the
            // same as Near.
            switch (alignment)
            {
                case StringAlignment.Near:
                    return HorizontalAlignment.Left;
                case StringAlignment.Far:
                    return HorizontalAlignment.Right;
                case StringAlignment.Center:
                    return HorizontalAlignment.Center;
                default:
                    return HorizontalAlignment.Left;
            }
        }

        public static OxyRect ToOxyRect(this RectangleF rectangle)
        {
            return new OxyRect(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height);
        }

        public static OxyColor ToOxyColor(this Color color)
        {
            // All four ARGB channels are copied, so transparency is kept.
            return OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static VerticalAlignment ToVeriticalAlignment(this StringAlignment alignment)
        {
            // Near maps to top and Far to bottom. Any value not listed falls back to top.
            switch (alignment)
            {
                case StringAlignment.Near:
                    return VerticalAlignment.Top;
                case StringAlignment.Far:
                    return VerticalAlignment.Bottom;
                case StringAlignment.Center:
                    return VerticalAlignment.Middle;
                default:
                    return VerticalAlignment.Top;
            }
        }
    }
}
