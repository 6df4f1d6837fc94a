// Replacement for the FlexCel (TMS) Excel API, written from its callers in TalriZa; files are written with NPOI.
using System;

namespace FlexCel.Render
{
    /// <summary>
    /// Screen sizes of columns and rows at 96 dpi with the default font (Calibri 11, widest digit 7 pixels),
    /// as Excel draws them; used to place images.
    /// </summary>
    internal static class PixelMetrics
    {
        /// <summary>Excel's default column: 8.43 characters, 64 pixels (in 1/256 of a character, padding included).</summary>
        internal const int DefaultColWidth = 2340;

        /// <summary>Excel's default row: 15 points, in 1/20 of a point.</summary>
        internal const int DefaultRowHeight = 300;

        const int MaxDigitWidth = 7;

        internal static double ColWidthToPixels(int width)
        {
            return Math.Truncate((width + Math.Truncate(128.0 / MaxDigitWidth)) / 256.0 * MaxDigitWidth);
        }

        internal static double RowHeightToPixels(int height)
        {
            return Math.Round(height / 15.0);
        }
    }
}
