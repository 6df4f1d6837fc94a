/*
 * Extends the plot render context with PDF drawing: clipped and rotated text with alignment and an
 * optional maximum size, raw images with opacity and interpolation, embedded PDF data that can be
 * measured and drawn into a rectangle, viewport scaling and rounded clipping.
 */
using System;

namespace OxyPlot
{
    public interface IPDFRenderContext : IRenderContext
    {
        void DrawClippedText(OxyRect clippingRectangle, ScreenPoint p, string text, OxyColor fill, string fontFamily = null, double fontSize = 10, double fontWeight = 500, double rotate = 0, bool strikeout = false, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Top, OxySize? maxSize = null);
        void DrawImage(OxyImageRaw source, double destX, double destY, double destWidth, double destHeight, double opacity, bool interpolate);
        void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, bool strikeOut, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize);
        void RestoreViewport();
        OxySize MeasurePdf(Byte[] data);
        /// <summary>
        /// The viewport takes a source rectangle and a new size; scaleFont, on by default, says
        /// whether text sizes follow the scaling.
        /// </summary>
        void SetViewport(double x, double y, double width, double height, double newWidth, double newHeight, bool scaleFont = true);
        void DrawPdf(byte[] data, double destX, double destY, double destWidth, double destHeight);
        /// <summary>
        /// Returns a bool for the caller to check; what true means is left to the implementation.
        /// </summary>
        bool SetRoundedClip(OxyRect rect, float rx, float ry);
    }
}
