/*
 * Report item that draws one value index (Layer) of a batch's readings laid out on the batch's own
 * row and column grid, one window of Rows by Columns cells at a time. Draw gets the page's start
 * row for the batch, maps that reading to a grid cell, and fills a table with grid row numbers,
 * column names and reading values, shading out-of-specification values. GetEndRow works out where
 * the next window would start and records the furthest end row per batch in a shared dictionary.
 * Without a bound batch or a grid, a hatch is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using OxyPlot;

namespace TalriZa.Model
{
    public class ReportItemGridReadings : ReportItemBox
    {

        public ReportItemGridReadings()
        {
            Border = Borders.None;
            // Both constructors set the same border and line color.
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        public ReportItemGridReadings(ReportPage parent) : base(parent)
        {
            Border = Borders.None;
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        /// <summary>
        /// -1 means no batch is bound. Draw then hatches, GetEndRow records nothing, and the
        /// initial size comes from the base class.
        /// </summary>
        public int BatchIndex { get; set; } = -1;

        public int Columns { get; set; }

        public override bool ForcePageRepeat
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Index of the value inside each reading that cells show and test against limits.
        /// </summary>
        public int Layer { get; set; }

        public int Rows { get; set; }

        public bool ShowLimitColors { get; set; }

        public override void Draw(OxyPlot.IPDFRenderContext gr)
        {
            base.Draw(gr);
            RectangleF bounds = GetNormalizedRectangle(Rectangle);
            // The batch needs at least one grid row and one grid column. A zero in either falls
            // back to the hatch.
            if (BatchIndex != -1 && Parent.ParentReport.Batches[BatchIndex].Batch.BatchGridColumns > 0 && Parent.ParentReport.Batches[BatchIndex].Batch.BatchGridRows > 0)
            {
                Batch batch = Parent.ParentReport.Batches[BatchIndex].Batch;
                // One extra row and one extra column hold the grid labels. For example, Rows 40 in
                // a box 600 high gives rows 600/41, about 14.6, high.
                float rowHeight = bounds.Height / (Rows + 1);
                int startRow = Parent.GetBatchStartRow(BatchIndex);
                TablePainter tablePainter = new TablePainter();
                tablePainter.X = bounds.X;
                tablePainter.Y = bounds.Y;
                tablePainter.Width = bounds.Width;
                tablePainter.Height = bounds.Height;
                tablePainter.Rows = Rows + 1;
                tablePainter.Columns = Columns + 1;
                //Calculate row and column of first reading
                int batchGridStartRow, batchGridStartColumn;
                // The reading at the page's start row gives, through its Id, the grid row and
                // column where this window begins.
                IBatchReading readingStart = batch.GetReading(startRow);
                batch.ReadingNumberToRowColumn(readingStart.Id, out batchGridStartRow, out batchGridStartColumn);
                int batchGridRows = batch.BatchGridRows;
                int batchGridColumns = batch.BatchGridColumns;
                tablePainter.RowHeights[0] = new Row(false, rowHeight);
                for (int i = 0; i < Rows; i++)
                {
                    // Row labels are 1-based grid row numbers, so start row 40 labels the first
                    // body row 41. Rows past the grid get no label cell.
                    tablePainter.RowHeights[i + 1] = new Row(false, rowHeight);
                    //Add grid reference
                    if (i + batchGridStartRow < batchGridRows)
                        tablePainter.Cells.Add(new CellLocation(i + 1, 0), new CellDetails((i + batchGridStartRow + 1).ToString(CultureInfo.InvariantCulture), StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, XmlColor.FromArgb(0, 0, 0, 0), XmlColor.FromRgb(0, 0, 0), false, null));
                }
                // Every column, label column included, gets the same fraction: Columns 15 gives
                // 1/16 each.
                tablePainter.ColumnWidths[0] = new Column(true, 1f / tablePainter.Columns);
                for (int i = 0; i < Columns; i++)
                {
                    // Column labels are named from the absolute grid column, so a window starting
                    // at column 15 labels its first body column with name 15.
                    tablePainter.ColumnWidths[i + 1] = new Column(true, 1f / tablePainter.Columns);
                    //Add grid reference
                    if (i + batchGridStartColumn < batchGridColumns)
                        tablePainter.Cells.Add(new CellLocation(0, i + 1), new CellDetails(Batch.GetGridColumnName(i + batchGridStartColumn), StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, XmlColor.FromArgb(0, 0, 0, 0), XmlColor.FromRgb(0, 0, 0), false, null));
                }
                // Cells with no reading, and cells within limits, use this white.
                XmlColor emptyCellBgColor = XmlColor.FromRgb(255, 255, 255);
                //Add cells
                for (int row = batchGridStartRow; row < batchGridStartRow + Rows; row++)
                {
                    for (int col = batchGridStartColumn; col < batchGridStartColumn + Columns; col++)
                    {
                        //For cells which are greater than No of rows/cols in total skip
                        if (row < batchGridRows && col < batchGridColumns)
                        {
                            // The grid cell maps to a reading number and then to a row index in
                            // the batch. -1 means no reading sits in that cell, so it stays blank
                            // and white.
                            int readingN = batch.RowColumnToReadingNumber(row, col);
                            int readingIndex = batch.RowOfReadingNumber(readingN);
                            string cellText = "";
                            XmlColor cellBgColor = emptyCellBgColor;
                            if (readingIndex != -1)
                            {
                                IBatchReading reading = batch.GetReading(readingIndex);
                                // Only readings flagged IncludeInStats with a non-NaN value in
                                // this layer show their value. Any other reading shows a dash.
                                if ((reading.Flags & BatchReadingFlags.IncludeInStats) == BatchReadingFlags.IncludeInStats && !double.IsNaN(reading[Layer]))
                                {
                                    //Set Color
                                    LimitStatus ls = batch.OutsideLimitForHighlight(Layer, reading[Layer]);
                                    // Above or below specification shades the cell light red. Any
                                    // other status keeps it white.
                                    if (ls == LimitStatus.AboveSpecification || ls == LimitStatus.BelowSpecification)
                                        cellBgColor = XmlColor.FromRgb(255, 170, 170);

                                    cellText = reading.ToDisplayString(Layer);
                                }
                                else
                                    cellText = "-";
                            }
                            // Text contrasts with the chosen background. With ShowLimitColors off,
                            // every cell is forced to black on white, even when out of limits.
                            XmlColor cellTextColor = cellBgColor.ConstrastingColor;
                            if (!ShowLimitColors)
                            {
                                cellTextColor = XmlColor.FromRgb(0, 0, 0);
                                cellBgColor = XmlColor.FromRgb(255, 255, 255);
                            }

                            // Body cells are offset by one for the label row and column. For
                            // example, grid cell (42, 3) in a window starting at (40, 0) lands in
                            // table cell (3, 4).
                            tablePainter.Cells.Add(new CellLocation(row - batchGridStartRow + 1, col - batchGridStartColumn + 1), new CellDetails(cellText, StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, true, cellBgColor, cellTextColor, false, null));
                        }
                        else
                        {
                            // Window cells beyond the grid's extent get no border and no text.
                            tablePainter.Cells.Add(new CellLocation(row - batchGridStartRow + 1, col - batchGridStartColumn + 1), new CellDetails("", StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.None, true, emptyCellBgColor, XmlColor.FromRgb(0, 0, 0), false, null));
                        }
                    }
                }
                tablePainter.Draw(gr);
            }
            else
                DrawHatch(gr);
        }

        /// <summary>
        /// Adds to maxRow, under this item's batch index, the row index up to which this window's
        /// readings reach. The report can use it to start the next page.
        /// </summary>
        public override void GetEndRow(Dictionary<int, int> maxRow)
        {
            base.GetEndRow(maxRow);
            if (BatchIndex != -1 && Parent.ParentReport.Batches[BatchIndex].Batch.BatchGridColumns > 0 && Parent.ParentReport.Batches[BatchIndex].Batch.BatchGridRows > 0)
            {
                Batch batch = Parent.ParentReport.Batches[BatchIndex].Batch;
                // Starts from the page's start row. It stays there if that row is already at or
                // past RowCount.
                int endRow = Parent.GetBatchStartRow(BatchIndex);
                //Only process to end if this ReportItem has not already consumed all rows,
                //note endRow is an index
                if (endRow < batch.RowCount && batch.BatchGridColumns > 0 && batch.BatchGridRows > 0)
                {
                    int batchGridStartRow, batchGridStartColumn;
                    IBatchReading readingStart = batch.GetReading(endRow);
                    batch.ReadingNumberToRowColumn(readingStart.Id, out batchGridStartRow, out batchGridStartColumn);
                    // The next window begins Columns to the right, and passing the last grid
                    // column wraps to column 0, Rows further down. For example, start (0, 10) with
                    // 15 columns on a 20-column grid gives column 25, which wraps to (40, 0) with
                    // Rows 40.
                    batchGridStartColumn += Columns;
                    bool limitReached = false;
                    if (batchGridStartColumn >= batch.BatchGridColumns)
                    {
                        batchGridStartColumn = 0;
                        batchGridStartRow += Rows;
                        // Wrapping past the last grid row means this window reaches the end, so
                        // endRow becomes RowCount.
                        if (batchGridStartRow >= batch.BatchGridRows)
                            limitReached = true;
                    }
                    if (!limitReached)
                    {
                        int readingN = batch.RowColumnToReadingNumber(batchGridStartRow, batchGridStartColumn);
                        // The next page's first reading, minus one, is the last row of this page. An
                        // empty cell there means the readings end before it, as at the grid's end.
                        int nextRow = batch.RowOfReadingNumber(readingN);
                        endRow = nextRow != -1 ? nextRow - 1 : batch.RowCount; //-1 as index of next row
                    }
                    else
                        endRow = batch.RowCount;
                }
                // Keeps the larger of the stored value and this item's end row, so the furthest
                // end reported for a batch wins.
                if (!maxRow.TryGetValue(BatchIndex, out int actualEndRow))
                    maxRow.Add(BatchIndex, endRow);
                else
                    maxRow[BatchIndex] = Math.Max(actualEndRow, endRow);
            }
        }

        /// <summary>
        /// Width grows by 15 per batch column from 55. For example, 4 columns give a size of 115 by
        /// 105.
        /// </summary>
        public override SizeF GetInitialiseSize()
        {
            if (BatchIndex == -1)
                return base.GetInitialiseSize();
            else
                return new SizeF(55 + Parent.ParentReport.Batches[BatchIndex].Batch.ColumnCount * 15, 105);
        }
    }
}
