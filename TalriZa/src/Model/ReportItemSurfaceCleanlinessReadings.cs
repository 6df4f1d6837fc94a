/*
 * Draws a surface-cleanliness batch as one or more side-by-side tables inside a PDF report item,
 * and counts how many batch rows those tables hold so the report knows where the item ends. Draw
 * starts at the row the parent page gives for this batch and fills each column's table with up to
 * Rows data rows under a header. It then hands the next unplaced batch row on to the following
 * column. GetRowCount repeats the same row accounting without drawing, and GetEndRow turns its
 * result into a last-row entry per batch index. The first row of each sub-batch is preceded by
 * five statistic rows, a plain reading takes one row plus optional comment rows, and with
 * ShowReadingInfo an extended reading takes seven rows with OxyPlot charts drawn in custom cells.
 * ValidColumns, set directly or through the Select methods, chooses which batch columns appear,
 * and while BatchIndex is -1 Draw draws only the base item.
 */
using TalriZa.Portable;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace TalriZa.Model
{
    /// <summary>
    /// Draws the contents of a salt batch in a report.  This will span multiple lines in the report.
    /// </summary>
    public class ReportItemSurfaceCleanlinessReadings : ReportItemBox
    {
        /// <summary>
        /// Virtual width, in plot units, at which every chart in the extended-reading cells is
        /// rendered. Each chart's height is scaled from its cell's aspect ratio, so the chart keeps
        /// its shape whatever the cell size.
        /// </summary>
        const int PointsChartWidth = 480;

        /// <summary>
        /// Number of table rows an extended reading spans when ShowReadingInfo is on. Draw also
        /// uses it to size the chart columns, and GetRowCount charges the same value so both
        /// methods count rows the same way.
        /// </summary>
        const int ReadingItemRows = 7;

        /// <summary>
        /// Draw and GetRowCount both charge this many rows before the first row of each sub-batch.
        /// Draw casts 0 to 4 to SubBatchRowTypes to choose each of those rows' content.
        /// </summary>
        const int SubBatchRows = 5; // Sub Batch Rows include section title, mean, minimum, maximum, and standard deviation.

        /// <summary>
        /// Constructor to fix the default border color.
        /// </summary>
        public ReportItemSurfaceCleanlinessReadings()
        {
            // No outer border is drawn. The light gray LineColor is also used in Draw as the fill
            // of the sub-batch statistic cells.
            Border = Borders.None;
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        /// <summary>
        /// Constructor to fix the default border color and also set the parent.
        /// </summary>
        /// <param name="parent">The page that this item is in.</param>
        public ReportItemSurfaceCleanlinessReadings(ReportPage parent)
            : base(parent)
        {
            // Same defaults as the parameterless constructor; the two must be kept in step if
            // either changes.
            Border = Borders.None;
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        /// <summary>
        /// How many columns the contents of a batch should appear in.
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        /// How many rows are avaliable to be used.
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// Should the date/time column be displayed.
        /// </summary>
        public bool ShowDateTime { get; set; }

        /// <summary>
        /// Converts millimeters to points, used to set the PDF viewport.
        /// </summary>
        public double MMToPoints(double mmValue)
        {
            // 2.83465 is 72 points per inch divided by 25.4 mm per inch, so 210 mm becomes about
            // 595.3 points. The chart cells use this so the viewport handed to the render context
            // is in points, while cell rectangles are in millimetres.
            return mmValue * 2.83465d;
        }

        /// <summary>
        /// Draws the readings of the batch as a table within the area of this item.
        /// </summary>
        /// <param name="gr">A wrapper around a canvas which can draw lines, text, images, etc.</param>
        public override void Draw(IPDFRenderContext gr)
        {
            // The base item draws first, so the tables are painted on top of whatever it produces.
            base.Draw(gr);

            // Every table position below is an offset into this rectangle.
            RectangleF itemRect = GetNormalizedRectangle(Rectangle);

            // A BatchIndex of -1 means no batch is bound; nothing beyond the base item is drawn.
            if (BatchIndex != -1)
            {
                // Get whatever that we can about the current batch.
                Batch batch = Parent.ParentReport.Batches[BatchIndex].Batch;

                // Calculate widths and heights needed to draw out multiple instances of the batch items
                // if we are going to be spanning the batch items over more than one column.
                float oneColWidth = 0;
                // Adjacent columns are separated by 2.5-unit gaps. With Columns = 3 and a 180-wide
                // item, the gaps total 5 and each column is (180 − 5) / 3 ≈ 58.33 wide.
                if (Columns > 0)
                {
                    oneColWidth = 2.5f * (Columns - 1);
                }
                float cellWidth = (itemRect.Width - oneColWidth) / Columns;

                // Calculate the cell height so that the all the cells together take up the area given in a single column.
                // We are adding 1 to the Rows to leave room for a header row.
                // If we are using a vertical header, specifically size it so that it will be readable.
                float cellHeight;
                float headerRowHeight;

                // Example: with an item height of 210 and Rows = 20, a vertical header is (210 /
                // 20) × 12 = 126 tall and each data row is (210 − 126) / 20 = 4.2. Without a
                // vertical header, the same item is split into 21 equal slots of 10, one of them
                // for the header.
                if (VerticalHeader)
                {
                    headerRowHeight = (itemRect.Height / Rows) * 12;
                    cellHeight = (itemRect.Height - headerRowHeight) / Rows;
                }
                else
                {
                    cellHeight = itemRect.Height / (Rows + 1);
                    headerRowHeight = cellHeight;
                }
                
                // Batch row where this item begins, supplied by the page. The same variable
                // carries across the column loop, so each column continues where the previous one
                // stopped.
                int currentBatchRow = Parent.GetBatchStartRow(BatchIndex);

                for (int col = 0; col < Columns; col++)
                {
                    // Once every batch row has been placed, the remaining columns are skipped, so
                    // no empty table is drawn.
                    if (currentBatchRow < batch.RowCount)
                    {
                        // Create a table painter to position everything in a table.
                        TablePainter tablePainter = new TablePainter();
                        // Each table is shifted by the widths of the columns before it plus 2.5
                        // per gap. In the example above, column 2 starts 116.67 + 5 units in from
                        // the item's left edge.
                        tablePainter.X = itemRect.X + (cellWidth * col) + (col * 2.5f);
                        tablePainter.Width = cellWidth;
                        tablePainter.Y = itemRect.Y;
                        tablePainter.Height = itemRect.Height;

                        // Setup the header row.
                        tablePainter.RowHeights[0] = new Row(false, headerRowHeight);

                        int firstColumnWidth = 0;
                        // A time column exists only when the batch has absolute or relative times
                        // and ShowDateTime is set. It takes index 0 with a fixed width of 27 and
                        // pushes the # column to index 1.
                        if ((batch.HasDateTime || batch.HasRelativeTime) && ShowDateTime)
                        {
                            tablePainter.ColumnWidths[0] = new Column(false, 27);

                            tablePainter.Cells.Add(new CellLocation(0, 0), new CellDetails(
                                AppResources.DateTime, 
                                VerticalHeader? StringAlignment.Near : StringAlignment.Center, 
                                StringAlignment.Near,
                                1,
                                1, 
                                null, 
                                Borders.All, 
                                false, 
                                null, 
                                null, 
                                VerticalHeader, 
                                new FontInfo() { FontStyle = FontStyle.Bold }));
                            // From here on, firstColumnWidth holds the index of the # column, and
                            // every later column index is counted from it.
                            firstColumnWidth = 1;
                            tablePainter.ColumnWidths[firstColumnWidth] = new Column(false, 10);
                        }
                        else
                        {
                            tablePainter.Columns = ValidColumns.Count + 1; // 1 for sample number
                            firstColumnWidth = 0;
                            // When ShowDateTime is set but the batch has no time data, there is no
                            // separate time column; the # column is widened to 37 instead of 10.
                            if (ShowDateTime)
                            {
                                tablePainter.ColumnWidths[firstColumnWidth] = new Column(false, 37);
                            }
                            else
                            {
                                tablePainter.ColumnWidths[firstColumnWidth] = new Column(false, 10);
                            }
                        }

                        tablePainter.Cells.Add(new CellLocation(0, firstColumnWidth), new CellDetails(
                            "#",
                            VerticalHeader ? StringAlignment.Near : StringAlignment.Center,
                            StringAlignment.Near,
                            1,
                            1,
                            null,
                            Borders.All,
                            false,
                            null,
                            null,
                            VerticalHeader,
                            new FontInfo() { FontStyle = FontStyle.Bold }));

                        // Value columns start right after the # column. For three valid columns
                        // with a time column, time is at 0, # at 1 and the values at 2 to 4, so 5
                        // columns in all. Without a time column, # is at 0, the values at 1 to 3,
                        // and there are 4 columns.
                        int columnSampleText = 1 + firstColumnWidth;
                        tablePainter.Columns = ValidColumns.Count + 1 + firstColumnWidth;
                        
                        // support extended reading
                        int columnSaltDensityMapHeatImage = -1;
                        if (this.ShowReadingInfo)
                        {
                            // The chart columns are appended after the last value column. The heat
                            // map takes this index, and the pass/fail text and pass/fail plot take
                            // the next two under one header spanning both. The histogram goes
                            // last, under the Distribution header.
                            columnSaltDensityMapHeatImage = tablePainter.Columns;

                            BaseUnits units = Parent.ParentReport.Batches[BatchIndex].GetUnits(0);
                            tablePainter.Cells.Add(
                                new CellLocation(0, columnSaltDensityMapHeatImage),
                                new CellDetails(
                                    String.Format("{0}\n({1})", AppResources.SaltDensityMap, units.DisplayUnit.ShortName),
                                    StringAlignment.Near,
                                    StringAlignment.Near,
                                    1,
                                    1,
                                    null,
                                    Borders.All,
                                    false,
                                    null,
                                    null,
                                    false,
                                    null) { Vertical = VerticalHeader });

                            // set the width of the heat image so it
                            //  will be 7 times the width of the rows
                            tablePainter.ColumnWidths[columnSaltDensityMapHeatImage] = new Column(false, cellHeight * ReadingItemRows + 1);

                            // Each chart column added raises the column count by one, so after
                            // this block Columns is four larger than before it.
                            tablePainter.Columns++;

                            tablePainter.Cells.Add(
                                new CellLocation(0, columnSaltDensityMapHeatImage + 1),
                                new CellDetails(
                                    AppResources.PassFailMap,
                                    StringAlignment.Near,
                                    StringAlignment.Near,
                                    1,
                                    2,
                                    null,
                                    Borders.All,
                                    false,
                                    null,
                                    null,
                                    false,
                                    null) { Vertical = VerticalHeader });

                            // Fixed narrow width for the two lines of pass and fail percentages.
                            tablePainter.ColumnWidths[columnSaltDensityMapHeatImage + 1] = new Column(false, 15);
                            tablePainter.Columns++;

                            // The plot columns are seven row heights wide, so each chart cell is
                            // about as wide as the seven rows it spans are tall; with cellHeight
                            // 4.2 that is 29.4.
                            tablePainter.ColumnWidths[columnSaltDensityMapHeatImage + 2] = new Column(false, cellHeight * ReadingItemRows);
                            tablePainter.Columns++;

                            tablePainter.Cells.Add(
                                new CellLocation(0, columnSaltDensityMapHeatImage + 3),
                                new CellDetails(
                                    AppResources.Distribution,
                                    StringAlignment.Near,
                                    StringAlignment.Near,
                                    1,
                                    1,
                                    null,
                                    Borders.All,
                                    false,
                                    null,
                                    null,
                                    false,
                                    null) { Vertical = VerticalHeader });

                            tablePainter.ColumnWidths[columnSaltDensityMapHeatImage + 3] = new Column(false, cellHeight * ReadingItemRows);
                            tablePainter.Columns++;

                        }

                        // Each value column gets an equal 1/n share flagged with true, while the
                        // time, # and chart columns use false with the fixed sizes set above. The
                        // header shows the batch column name with its display unit.
                        for (int c = 0; c < ValidColumns.Count; c++)
                        {
                            BatchColumn batchColumn = batch.GetColumn(ValidColumns[c]);

                            // Units are looked up per batch column, so each header carries its own
                            // unit.
                            BaseUnits colUnits = Parent.ParentReport.Batches[BatchIndex].GetUnits(ValidColumns[c]);

                            tablePainter.ColumnWidths[c + columnSampleText] = new Column(true, 1f / ValidColumns.Count);

                            tablePainter.Cells.Add(new CellLocation(0, c + columnSampleText),
                                new CellDetails(
                                GetColumnAndUnitString(batchColumn.Name, colUnits.DisplayUnit.ShortName),
                                VerticalHeader? StringAlignment.Near : StringAlignment.Center,
                                StringAlignment.Near,
                                1,
                                1,
                                null,
                                Borders.All,
                                false,
                                null,
                                null,
                                VerticalHeader,
                                new FontInfo() { FontStyle = FontStyle.Bold }));
                        }

                        // fillCells counts the table rows used, starting at 1 below the header.
                        // After the loop, it equals the table's total row count including the
                        // header.
                        int fillCells = 1;

                        // Loop through all the rows in the batch until either we run out of batch rows or rows in which to put data.
                        for (; fillCells <= Rows && currentBatchRow < batch.RowCount; currentBatchRow++)
                        {
                            // display batch infos
                            int subBatchIndex, subBatchRow;
                            // A batch row whose sub-batch index is not -1 and whose position
                            // inside that sub-batch is 0 opens a sub-batch. It gets the statistic
                            // block first, then its own reading below it.
                            batch.GetSubBatchInfo(currentBatchRow, out subBatchIndex, out subBatchRow);
                            if (subBatchIndex != -1 && subBatchRow == 0)
                            {
                                // If the statistic block would not fit, the loop breaks before
                                // currentBatchRow is incremented, so the same batch row and its
                                // block open the next column. Example: Rows = 20 and fillCells =
                                // 17 give 17 + 5 = 22 > 20.
                                if (fillCells + SubBatchRows > Rows)
                                {
                                    break;
                                }

                                // generate the base statistics
                                SubBatch subBatch = batch.GetSubBatch(subBatchIndex);
                                // Statistics come from the sub-batch's own batch, not the whole
                                // batch. Update(true) runs before any figure is read from them.
                                IBatchStatistics stats = subBatch.Batch.NewStatistics();
                                stats.Update(true);

                                for (int subBatchRowType = 0; subBatchRowType < SubBatchRows; subBatchRowType++)
                                {
                                    // Statistic rows use the ordinary data-row height.
                                    tablePainter.RowHeights[fillCells] = new Row(false, cellHeight);
                                    // The row label spans the time and # columns (columnSampleText
                                    // columns) and, like the figures, is filled with LineColor.
                                    tablePainter.Cells.Add(new CellLocation(fillCells, 0),
                                        new CellDetails(
                                        SubBatchRowTypesEnum.GetName((SubBatchRowTypes)subBatchRowType),
                                        StringAlignment.Center,
                                        StringAlignment.Center,
                                        1,
                                        columnSampleText,
                                        null,
                                        Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                                        true,
                                        new XmlColor(LineColor),
                                        new XmlColor(XmlColor.FromRgb(0, 0, 0))));

                                    // The Name row shows the sub-batch name in one cell across all
                                    // value columns instead of per-column figures.
                                    if ((SubBatchRowTypes)subBatchRowType == SubBatchRowTypes.Name)
                                    {
                                        tablePainter.Cells.Add(new CellLocation(fillCells, columnSampleText),
                                                new CellDetails(
                                                    subBatch.Name,
                                                    StringAlignment.Near,
                                                    StringAlignment.Center,
                                                    1,
                                                    ValidColumns.Count,
                                                    null,
                                                    Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                                                    true,
                                                    new XmlColor(LineColor),
                                                    new XmlColor(XmlColor.FromRgb(0, 0, 0))));
                                    }
                                    else
                                    {
                                        for (int c = 0; c < ValidColumns.Count; c++)
                                        {
                                            // For each column on each statistic row, the formatted
                                            // statistics are fetched again and the one whose Id
                                            // matches the row type is picked.
                                            List<FormattedStatistic> batchStats = stats.GetBatchColumnStatistics(ValidColumns[c]).GetFormattedStatistics();
                                            string displayValue = "";
                                            switch ((SubBatchRowTypes)subBatchRowType)
                                            {
                                                case SubBatchRowTypes.Mean:
                                                    displayValue = batchStats.Find(x => x.Id == "MEAN").Value;
                                                    break;
                                                case SubBatchRowTypes.Minimum:
                                                    displayValue = batchStats.Find(x => x.Id == "MINIMUM").Value;
                                                    break;
                                                case SubBatchRowTypes.Maximum:
                                                    displayValue = batchStats.Find(x => x.Id == "MAXIMUM").Value;
                                                    break;
                                                case SubBatchRowTypes.StandardDeviation:
                                                    displayValue = batchStats.Find(x => x.Id == "SDEV").Value;
                                                    break;
                                            }

                                            tablePainter.Cells.Add(new CellLocation(fillCells, c + columnSampleText),
                                                new CellDetails(
                                                displayValue,
                                                StringAlignment.Far,
                                                StringAlignment.Center,
                                                1,
                                                1,
                                                null,
                                                Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                                                true,
                                                new XmlColor(LineColor),
                                                new XmlColor(XmlColor.FromRgb(0, 0, 0))));
                                        }
                                    }

                                    // After the block, fillCells has moved down by SubBatchRows.
                                    // The same batch row then continues to its reading below.
                                    fillCells++;
                                }
                            }

                            // Rows that are not SurfaceCleanlinessBatchReading are skipped without
                            // taking up any space, here and in GetRowCount.
                            SurfaceCleanlinessBatchReading nextReading = batch.GetReading(currentBatchRow) as SurfaceCleanlinessBatchReading;
                            if (nextReading != null)
                            {
                                // A reading has a comment when its Comment is anything other than
                                // the empty string.
                                bool hasComment = nextReading.Comment != "";

                                // add the comment onto the main part
                                int cellsPerReading = 1;

                                // extended reading info add onto next row
                                int cellsPerRow = 1;
                                // cellsPerReading is how many rows the reading's cells span;
                                // cellsPerRow is how far fillCells advances afterwards. For
                                // example, a plain reading with a comment and CommentRows = 1
                                // spans 1 row and advances 2. An extended reading with
                                // ShowReadingInfo spans 7 rows and advances 7, or CommentRows if
                                // that is larger.
                                if (hasComment && CommentRows > 0)
                                {
                                    // add comment to next row
                                    cellsPerRow = Math.Max(CommentRows, cellsPerRow);
                                }
                                if (this.ShowReadingInfo && nextReading.ExtendedReading)
                                {
                                    // float the rows up to 7 or comment lines, whichever is more
                                    cellsPerRow = Math.Max(ReadingItemRows, cellsPerRow);
                                    cellsPerReading = ReadingItemRows;
                                }

                                // Only the reading's own span has to fit. Example: Rows = 20,
                                // fillCells = 15 and an extended reading give 22 > 20, so the loop
                                // breaks and the row waits for the next column.
                                if (fillCells + cellsPerReading > Rows)
                                {
                                    break;
                                }
                                
                                // Heights are set only for the rows the reading's cells cover.
                                for (int r = fillCells; r < fillCells + cellsPerReading; r++)
                                {
                                    tablePainter.RowHeights[r] = new Row(false, cellHeight);
                                }

                                string extendedTime = "";
                                string extendedContent = "";
                                // Time and sequence number are filled in only when the batch says
                                // this reading's flags advance the Id; otherwise both cells stay
                                // blank.
                                if (batch.ShouldIncrementId(nextReading.Flags))
                                {
                                    if (nextReading.HasTime)
                                    {
                                        if (batch.HasDateTime)
                                        {
                                            extendedTime = nextReading.Time.ToString(Parent.ParentReport);
                                        }
                                        else if (batch.HasRelativeTime)
                                        {
                                            // Relative times are stored as ticks and printed as a
                                            // TimeSpan; 90 seconds, for example, prints as
                                            // 00:01:30.
                                            extendedTime = new TimeSpan(nextReading.Time.Ticks).ToString();
                                        }
                                    }

                                    extendedContent = nextReading.Id.ToString(CultureInfo.InvariantCulture);
                                }

                                FontStyle fs = FontStyle.Regular;

                                // A reading whose flags lack IncludeInStats is drawn struck
                                // through in every value cell.
                                if ((nextReading.Flags & BatchReadingFlags.IncludeInStats) != BatchReadingFlags.IncludeInStats)
                                {
                                    fs |= FontStyle.Strikeout;
                                }

                                // The time cell is added only when the time column was created
                                // above, so the same condition is repeated here. NoWrap keeps the
                                // time on one line.
                                if ((batch.HasDateTime || batch.HasRelativeTime) && ShowDateTime)
                                {
                                    tablePainter.Cells.Add(new CellLocation(fillCells, 0),
                                        new CellDetails(
                                        extendedTime,
                                        StringAlignment.Center,
                                        StringAlignment.Near,
                                        cellsPerReading,
                                        1,
                                        null,
                                        Borders.All,
                                        false,
                                        null,
                                        null,
                                        false,
                                        null) { NoWrap = true });
                                }

                                // The # cell sits in column firstColumnWidth and spans all of the
                                // reading's rows.
                                tablePainter.Cells.Add(new CellLocation(fillCells, firstColumnWidth),
                                        new CellDetails(
                                        extendedContent,
                                        StringAlignment.Center,
                                        StringAlignment.Near,
                                        cellsPerReading,
                                        1,
                                        null,
                                        Borders.All,
                                        false,
                                        null,
                                        null,
                                        false,
                                        null));

                                for (int c = 0; c < ValidColumns.Count; c++)
                                {
                                    // The background starts fully transparent and becomes light
                                    // red only for values above or below specification.
                                    // IsVisible() then decides whether the cell is filled.
                                    XmlColor backColor = XmlColor.FromArgb(0, 0, 0, 0);
                                    // NaN values skip the limit check and are never highlighted.
                                    if (!Double.IsNaN(nextReading[ValidColumns[c]]))
                                    {
                                        LimitStatus limit = batch.OutsideLimitForHighlight(ValidColumns[c], nextReading[ValidColumns[c]]);

                                        if (limit == LimitStatus.AboveSpecification || limit == LimitStatus.BelowSpecification)
                                        {
                                            backColor = XmlColor.FromRgb(255, 170, 170);
                                        }
                                    }

                                    // draw the borders on the top and sides of the cell
                                    Borders readingBorders = Borders.Left | Borders.Right | Borders.Top;
                                    // When a comment follows, the bottom edge stays open. The
                                    // comment cell draws only left, right and bottom borders, so
                                    // reading and comment close as one box.
                                    if (!hasComment)
                                    {
                                        // draw a bottom to close the cell
                                        readingBorders |= Borders.Bottom;
                                    }

                                    tablePainter.Cells.Add(new CellLocation(fillCells, c + columnSampleText),
                                        new CellDetails(
                                        nextReading.ToDisplayString(ValidColumns[c]),
                                        StringAlignment.Far,
                                        StringAlignment.Center,
                                        cellsPerReading,
                                        1,
                                        null,
                                        readingBorders,
                                        backColor.IsVisible(),
                                        backColor,
                                        new XmlColor(XmlColor.FromRgb(0, 0, 0)), 
                                        false, 
                                        new FontInfo() { FontStyle = fs }));
                                }

                                // In ShowReadingInfo mode, every reading gets the four chart
                                // cells. They stay empty but bordered for non-extended readings,
                                // so the grid remains complete.
                                if (this.ShowReadingInfo)
                                {
                                    CellDetails heightDetail = new CellDetails(
                                        "",
                                        StringAlignment.Center,
                                        StringAlignment.Near,
                                        cellsPerReading,
                                        1,
                                        null,
                                        Borders.All,
                                        false,
                                        null,
                                        null,
                                        false,
                                        null);

                                    CellDetails passfail = new CellDetails(
                                       "",
                                        StringAlignment.Center,
                                        StringAlignment.Near,
                                        cellsPerReading,
                                        1,
                                        null,
                                        Borders.All,
                                        false,
                                        null,
                                        null,
                                        false,
                                        null);

                                    CellDetails avgDetail = new CellDetails(
                                       "",
                                        StringAlignment.Center,
                                        StringAlignment.Near,
                                        cellsPerReading,
                                        1,
                                        null,
                                        Borders.All,
                                        false,
                                        null,
                                        null,
                                        false,
                                        null);

                                    CellDetails passfailplotDetail = new CellDetails(
                                       "",
                                        StringAlignment.Center,
                                        StringAlignment.Near,
                                        cellsPerReading,
                                        1,
                                        null,
                                        Borders.All,
                                        false,
                                        null,
                                        null,
                                        false,
                                        null);

                                    // Only extended readings get drawing callbacks. The lambdas
                                    // run later, when the table painter draws the cell.
                                    // nextReading is declared inside the row loop, so each
                                    // callback captures its own reading.
                                    if (nextReading.ExtendedReading)
                                    {
                                        heightDetail.CustomCellDraw = (RectangleF cr, CellLocation cl) =>
                                        {
                                            // Example: a 40 × 30 cell gives percent = 3 and
                                            // shrinks by 3 on every side to 34 × 24. Then w = 480
                                            // and h = 480 × 24 / 34 ≈ 338.8, which keeps the
                                            // cell's aspect ratio.
                                            float percent = cr.Height / 10;
                                            cr.Inflate(new SizeF(-percent, -percent));

                                            double w = PointsChartWidth;
                                            double h = PointsChartWidth * (cr.Height / cr.Width);

                                            // The viewport maps the padded cell, converted from
                                            // millimetres to points, onto a 480-wide virtual area,
                                            // so the plot is laid out at the same scale in every
                                            // cell.
                                            gr.SetViewport(
                                                this.MMToPoints(cr.Left),
                                                this.MMToPoints(cr.Top),
                                                this.MMToPoints(cr.Width),
                                                this.MMToPoints(cr.Height),
                                                w,
                                                h);

                                            // The finally block restores the viewport even if
                                            // building or rendering the plot throws. Without it,
                                            // later cells would be drawn in the chart's
                                            // coordinates.
                                            try
                                            {
                                                PlotModel heatMap = nextReading.GetHeatMapPlotModel();

                                                // must be called to setup axis
                                                ((IPlotModel)heatMap).Update(true);

                                                ((IPlotModel)heatMap).Render(gr, w, h);
                                            }
                                            finally
                                            {
                                                gr.RestoreViewport();
                                            }

                                            return true;
                                        };

                                        passfail.CustomCellDraw = (RectangleF cr, CellLocation cl) =>
                                        {
                                            // The percentages are fractions scaled by 100 with one
                                            // decimal, so a FailPercent of 0.125 prints as "Fail:
                                            // 12.5%".
                                            string countFail = $"{AppResources.Fail}: {nextReading.FailPercent*100:0.0}%";
                                            string countPass = $"{AppResources.Pass}: {nextReading.PassPercent*100:0.0}%";

                                            // No viewport is set here, so the text is placed in
                                            // the cell's own coordinates: fail in red 5 units
                                            // above the centre, pass in green 5 units below, at
                                            // size 6, centred both ways.
                                            gr.DrawText(new ScreenPoint(cr.Left + cr.Width / 2, cr.Top + cr.Height / 2 - 5), countFail, OxyColors.Red, null, 6, 400, 0, HorizontalAlignment.Center, VerticalAlignment.Middle);
                                            gr.DrawText(new ScreenPoint(cr.Left + cr.Width / 2, cr.Top + cr.Height / 2 + 5), countPass, OxyColors.Green, null, 6, 400, 0, HorizontalAlignment.Center, VerticalAlignment.Middle);

                                            return true;
                                        };
                                            
                                        // Same padding, viewport and restore rules as the heat
                                        // map, but rendering the reading's pass/fail plot model
                                        // into the second column under the shared PassFailMap
                                        // header.
                                        avgDetail.CustomCellDraw = (RectangleF cr, CellLocation cl) =>
                                        {
                                            // add some padding to replicate the image constraints
                                            float percent = cr.Height / 10;
                                            cr.Inflate(new SizeF(-percent, -percent));

                                            double w = PointsChartWidth;
                                            double h = PointsChartWidth * (cr.Height / cr.Width);

                                            gr.SetViewport(
                                                this.MMToPoints(cr.Left),
                                                this.MMToPoints(cr.Top),
                                                this.MMToPoints(cr.Width),
                                                this.MMToPoints(cr.Height),
                                                w,
                                                h);

                                            try
                                            {
                                                PlotModel plotModel = nextReading.GetPassFailPlotModel();

                                                // must be called to setup axis
                                                ((IPlotModel)plotModel).Update(true);
                                                ((IPlotModel)plotModel).Render(gr, w, h);
                                            }
                                            finally
                                            {
                                                gr.RestoreViewport();
                                            }
                                            return true;
                                        };

                                        // Same steps again for the histogram in the Distribution
                                        // column. Its size is recomputed inline from the padded
                                        // cell, giving the same values as w and h.
                                        passfailplotDetail.CustomCellDraw = (RectangleF cr, CellLocation cl) =>
                                        {
                                            // add some padding to replicate the image constraints
                                            float percent = cr.Height / 10;
                                            cr.Inflate(new SizeF(-percent, -percent));

                                            double w = PointsChartWidth;
                                            double h = PointsChartWidth * (cr.Height / cr.Width);

                                            gr.SetViewport(
                                                this.MMToPoints(cr.Left),
                                                this.MMToPoints(cr.Top),
                                                this.MMToPoints(cr.Width),
                                                this.MMToPoints(cr.Height),
                                                w,
                                                h);

                                            try
                                            {
                                                PlotModel plotModel = nextReading.GetHistogramPlotModel();

                                                // must be called to setup axis
                                                ((IPlotModel)plotModel).Update(true);
                                                ((IPlotModel)plotModel).Render(gr, PointsChartWidth, PointsChartWidth * (cr.Height / cr.Width));
                                            }
                                            finally
                                            {
                                                gr.RestoreViewport();
                                            }

                                            return true;
                                        };
                                    }

                                    // The four cells are added at the reading's first row whether
                                    // or not callbacks were attached, each spanning
                                    // cellsPerReading rows.
                                    tablePainter.Cells.Add(new CellLocation(fillCells, columnSaltDensityMapHeatImage), heightDetail);
                                    tablePainter.Cells.Add(new CellLocation(fillCells, columnSaltDensityMapHeatImage + 1), passfail);
                                    tablePainter.Cells.Add(new CellLocation(fillCells, columnSaltDensityMapHeatImage + 2), avgDetail);
                                    tablePainter.Cells.Add(new CellLocation(fillCells, columnSaltDensityMapHeatImage + 3), passfailplotDetail);
                                }

                                // The comment starts one row below the reading's first row and
                                // spans CommentRows rows across all value columns, in gray text
                                // without fill.
                                if (hasComment && CommentRows > 0)
                                {
                                    tablePainter.Cells.Add(new CellLocation(fillCells + 1, columnSampleText),
                                        new CellDetails(
                                        nextReading.Comment,
                                        StringAlignment.Near,
                                        StringAlignment.Center,
                                        CommentRows,
                                        ValidColumns.Count,
                                        null,
                                        Borders.Left | Borders.Right | Borders.Bottom,
                                        false,
                                        null,
                                        new XmlColor(XmlColor.FromRgb(128, 128, 128))));
                                }

                                // Advancing by cellsPerRow rather than cellsPerReading leaves room
                                // for the comment rows before the next reading.
                                fillCells += cellsPerRow;
                            }
                        }

                        // The table is told its total row count, header included, and then drawn.
                        // The chart callbacks attached above run during this call.
                        tablePainter.Rows = fillCells;
                        tablePainter.Draw(gr);
                    }
                }
            }
        }

        /// <summary>
        /// Builds header text such as "Salt (mg)" from "Salt" and "mg". An empty unit returns the
        /// name alone, with no empty parentheses.
        /// </summary>
        public string GetColumnAndUnitString(string columnName, string unitName)
        {
            if (unitName != "")
            {
                return String.Format("{0} ({1})", columnName, unitName);
            }
            else
            {
                return columnName;
            }
        }

        /// <summary>
        /// For any batches that this item uses, find out the end rows and put them in a dictonary.
        /// </summary>
        /// <param name="maxRow">A dictonary mapping batch numbers to end rows.</param>
        public override void GetEndRow(Dictionary<int, int> maxRow)
        {
            // The base call runs first, so any entries it records are in place before this item
            // adds its own.
            base.GetEndRow(maxRow);

            // GetRowCount returns the first batch row not placed, so subtracting 1 gives the last
            // row drawn. Example: starting at 40 with 20 rows fitting gives 60, so 59 is recorded.
            int endRow = this.GetRowCount() - 1;
            int currentMax;
            // The first item for a batch adds the entry. Later items keep the larger value, so a
            // batch spread over several items ends at the furthest row any of them reached.
            if (!maxRow.TryGetValue(BatchIndex, out currentMax))
            {
                maxRow.Add(BatchIndex, endRow);
            }
            else
            {
                maxRow[BatchIndex] = Math.Max(currentMax, endRow);
            }
        }

        public int GetRowCount()
        {
            // results starts at the page's start row and ends as the index of the first batch row
            // left unplaced across all columns.
            int results = Parent.GetBatchStartRow(BatchIndex);
            if (BatchIndex != -1)
            {
                Batch batch = Parent.ParentReport.Batches[BatchIndex].Batch;
                // Mirrors Draw's column and row loops without drawing. A change to any row cost in
                // Draw must be made here too, or the counted rows stop matching the drawn rows.
                for (int col = 0; col < Columns; col++)
                {
                    if (results < batch.RowCount)
                    {
                        // Loop through all the rows in the batch until either we run out of batch rows or rows in which to put data.
                        for (int fillCells = 1; fillCells <= Rows && results < batch.RowCount; results++)
                        {
                            // display batch infos

                            int subBatchIndex, subBatchRow;
                            batch.GetSubBatchInfo(results, out subBatchIndex, out subBatchRow);
                            if (subBatchIndex != -1 && subBatchRow == 0)
                            {
                                // Same break as in Draw: the sub-batch's first row is not consumed
                                // and moves to the next column with its block.
                                if (fillCells + SubBatchRows > Rows)
                                {
                                    break;
                                }

                                // The five statistic rows are charged, then the loop falls through
                                // to the reading on the same batch row, as Draw does.
                                fillCells += SubBatchRows;
                            }

                            SurfaceCleanlinessBatchReading nextReading = batch.GetReading(results) as SurfaceCleanlinessBatchReading;
                            if (nextReading == null)
                            {
                                // continue still runs results++, so rows that are not
                                // surface-cleanliness readings are consumed at no row cost,
                                // matching Draw.
                                continue;
                            }
                            bool hasComment = nextReading.Comment != "";

                            // add the comment onto the main part
                            int cellsPerReading = 1;

                            // extended reading info add onto next row
                            int cellsPerRow = 1;
                            if (hasComment && CommentRows > 0)
                            {
                                // add comment to next row
                                cellsPerRow = Math.Max(CommentRows, cellsPerRow);
                            }
                            if (this.ShowReadingInfo && nextReading.ExtendedReading)
                            {
                                // float the rows up to 7 or comment lines, whichever is more
                                cellsPerRow = Math.Max(ReadingItemRows, cellsPerRow);
                                cellsPerReading = ReadingItemRows;
                            }
                            // Same fit test as Draw: only the reading's own span must fit, not its
                            // comment rows.
                            if (fillCells + cellsPerReading > Rows)
                            {
                                break;
                            }
                            // Advances by the full per-reading cost, comment rows included,
                            // exactly as Draw does.
                            fillCells += cellsPerRow;
                        }
                    }
                }
            }

            return results;
        }

        public void SelectAllColumns()
        {
            if (BatchIndex != -1)
            {
                // Replaces the selection with every column index from 0 to ColumnCount − 1, in
                // order. When BatchIndex is -1, the list is left unchanged.
                ValidColumns.Clear();
                for (int i = 0; i < Parent.ParentReport.Batches[BatchIndex].Batch.ColumnCount; i++)
                {
                    ValidColumns.Add(i);
                }
            }
        }

        public void SelectAllVisibleColumns()
        {
            if (BatchIndex != -1)
            {
                ValidColumns.Clear();
                // Keeps only the indexes the batch reports as visible, in the order it returns
                // them.
                ValidColumns.AddRange(Parent.ParentReport.Batches[BatchIndex].Batch.GetVisibleColumnIndexes());
            }
        }

        public void SelectColumns(int[] columns)
        {
            if (BatchIndex != -1)
            {
                ValidColumns.Clear();
                // Indexes are taken exactly as given, order and duplicates included; each one
                // becomes a value column in Draw.
                ValidColumns.AddRange(columns);
            }
        }

        /// <summary>
        /// -1 means no batch is bound; Draw then draws only the base item.
        /// </summary>
        public int BatchIndex { get; set; } = -1;

        /// <summary>
        /// Rows given to each reading's comment. With 0, comments are left out of the table and
        /// take no rows.
        /// </summary>
        public int CommentRows { get; set; } = 1;

        /// <summary>
        /// Batch column indexes to show, in display order; each gets one value column and one
        /// header.
        /// </summary>
        public List<int> ValidColumns { get; set; } = new List<int>();

        /// <summary>
        /// When true, header text is set vertically and the header row is twelve data-row slots
        /// tall.
        /// </summary>
        public bool VerticalHeader { get; set; } = true;

        /// <summary>
        /// When true, the four chart columns are added, and extended readings take seven rows each.
        /// </summary>
        public bool ShowReadingInfo { get; set; } = false;
    }
}
