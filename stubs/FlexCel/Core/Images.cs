// Replacement for the FlexCel (TMS) Excel API, written from its callers in TalriZa; files are written with NPOI.
using System;

namespace FlexCel.Core
{
    public enum TFlxAnchorType
    {
        MoveAndResize
    }

    /// <summary>
    /// Where an image sits: from (Row1, Col1) to (Row2, Col2), 1-based, each with an offset into that cell,
    /// kept as Dx in 1/1024 of the column's width and Dy in 1/256 of the row's height.
    /// </summary>
    public class TClientAnchor
    {
        /// <summary>The offsets are given in the anchor's own units: dx in 1/1024 of a column, dy in 1/256 of a row.</summary>
        public TClientAnchor(TFlxAnchorType anchorType, int row1, int dy1, int col1, int dx1, int row2, int dy2, int col2, int dx2)
        {
            AnchorType = anchorType;
            Row1 = row1;
            Dy1 = dy1;
            Col1 = col1;
            Dx1 = dx1;
            Row2 = row2;
            Dy2 = dy2;
            Col2 = col2;
            Dx2 = dx2;
        }

        /// <summary>
        /// The offsets are given in pixels, measured with the sizes of the workbook's active sheet. They may be
        /// negative or larger than the cell: the corner then moves into the cells before or after.
        /// </summary>
        public TClientAnchor(TFlxAnchorType anchorType, int row1, int dy1, int col1, int dx1, int row2, int dy2, int col2, int dx2, ExcelFile workbook)
        {
            AnchorType = anchorType;
            Row1 = row1;
            Col1 = col1;
            Row2 = row2;
            Col2 = col2;
            Dy1 = FromPixels(ref Row1, dy1, workbook.RowPixels, 256);
            Dx1 = FromPixels(ref Col1, dx1, workbook.ColPixels, 1024);
            Dy2 = FromPixels(ref Row2, dy2, workbook.RowPixels, 256);
            Dx2 = FromPixels(ref Col2, dx2, workbook.ColPixels, 1024);
        }

        internal TFlxAnchorType AnchorType;
        internal int Row1;
        internal int Dy1;
        internal int Col1;
        internal int Dx1;
        internal int Row2;
        internal int Dy2;
        internal int Col2;
        internal int Dx2;

        /// <summary>Gives the height and width of the anchored area in pixels, with the sizes of the workbook's active sheet.</summary>
        public void CalcImageCoords(ref double height, ref double width, ExcelFile workbook)
        {
            height = Span(Row1, Dy1, Row2, Dy2, workbook.RowPixels, 256);
            width = Span(Col1, Dx1, Col2, Dx2, workbook.ColPixels, 1024);
        }

        static double Span(int first, int offset1, int last, int offset2, Func<int, double> size, int parts)
        {
            double total = 0;
            for (int i = first; i < last; i++)
            {
                total += size(i);
            }
            return total - offset1 * size(first) / parts + offset2 * size(last) / parts;
        }

        /// <summary>Moves index back or forward until the pixel offset lies inside that cell, and returns it in 1/parts.</summary>
        static int FromPixels(ref int index, double pixels, Func<int, double> size, int parts)
        {
            while (pixels < 0 && index > 1)
            {
                index--;
                pixels += size(index);
            }
            if (pixels < 0)
            {
                pixels = 0;
            }
            while (pixels >= size(index) && size(index) > 0)
            {
                pixels -= size(index);
                index++;
            }
            double cell = size(index);
            return cell <= 0 ? 0 : Math.Min(parts - 1, (int)Math.Round(pixels * parts / cell));
        }
    }

    public class TImageProperties
    {
        public TImageProperties(TClientAnchor anchor, string fileName)
        {
            Anchor = anchor;
            FileName = fileName;
        }

        internal TClientAnchor Anchor;
        internal string FileName;
    }
}
