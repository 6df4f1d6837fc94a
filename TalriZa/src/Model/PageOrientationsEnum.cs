/*
 * Converts a portrait page size to the requested orientation: Portrait is returned as is, and any
 * other orientation swaps width and height.
 */
using System.Drawing;
namespace TalriZa.Model
{
    public static class PageOrientationsEnum
    {
        public static SizeF RotateSize(SizeF portraitSize, PageOrientations pageOrientation)
        {
            if (pageOrientation == PageOrientations.Portrait)
                return portraitSize;

            return new SizeF(portraitSize.Height, portraitSize.Width);
        }
    }
}
