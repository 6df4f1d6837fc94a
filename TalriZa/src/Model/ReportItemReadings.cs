/*
 * Draws a batch's readings as side-by-side tables inside the item's rectangle, resuming from the
 * row the parent page gives for the batch. Each table has a header row with an optional date/time
 * column, a "#" counter column, one column per ValidColumns entry and an optional Type column.
 * Reading rows follow the header, and a reading may take extra rows for its comment and its
 * latitude/longitude. The first reading of a sub-batch is preceded by a five-row block holding the
 * sub-batch name and its statistics. A table stops when the next reading or block would not fit
 * within Rows. GetRowCount replays the same fitting rules without drawing, so GetEndRow can report
 * the last reading placed.
 */
using TalriZa.Portable;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TalriZa.Model
{
    public class ReportItemReadings : ReportItemBox
    {
        /// <summary>
        /// This is the height of the block drawn before each sub-batch. Row 0 holds the name, and
        /// rows 1 to 4 hold statistics chosen by casting the row index to SubBatchRowTypes.
        /// </summary>
        private const int SubBatchRows = 5;

        /// <summary>
        /// -1 means no batch is bound, and Draw and the Select methods then do nothing.
        /// </summary>
        public int BatchIndex { get; set; } = -1;

        /// <summary>
        /// This is the number of extra table rows given to a reading with a non-empty comment, and
        /// a value of 0 or less hides comments.
        /// </summary>
        public int CommentRows { get; set; } = 1;
        public int Columns { get; set; }

        public override bool ForcePageRepeat => true;

        public int Rows { get; set; }
        public bool ShowDateTime { get; set; }
        public bool ShowType { get; set; }

        public bool ShowLongLat { get; set; }
        
        public bool VerticalHeader { get; set; }

        /// <summary>
        /// Holds indexes into the batch's columns in display order, and each index becomes one data
        /// column in every table.
        /// </summary>
        public List<int> ValidColumns { get; set; } = new List<int>();

        public ReportItemReadings()
        {
            Border = Borders.None;
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        public ReportItemReadings(ReportPage parent) : base(parent)
        {
            Border = Borders.None;
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        public override void Draw(IPDFRenderContext gr)
        {
            base.Draw(gr);
            var rect = GetNormalizedRectangle(Rectangle);

            if (BatchIndex != -1)
            {

                var batch = Parent.ParentReport.Batches[BatchIndex].Batch;

                float colSpace = 0;
                // Tables are separated by 2.5, so a width of 500 with Columns 2 gives colSpace 2.5
                // and a colWidth of 248.75 each.
                if (Columns > 0)
                    colSpace = 2.5f * (Columns - 1);

                var colWidth = (rect.Width - colSpace) / Columns;

                float rowHeight;
                float headerHeight;
                // A vertical header takes 12 row heights and the rest is split over Rows. For
                // example, height 300 with Rows 20 gives a header of 180 and rows of 6. Otherwise
                // the height is split into Rows + 1 equal slices, about 14.29 each for the same
                // numbers.
                if (VerticalHeader)
                {
                    headerHeight = (rect.Height / Rows) * 12;

                    rowHeight = (rect.Height - headerHeight) / Rows;
                }
                else
                {
                    rowHeight = rect.Height / (Rows + 1);

                    headerHeight = rowHeight;
                }

                    
                // row is the batch reading index shared by every table in this item, so each table
                // continues where the previous one stopped.
                var row = Parent.GetBatchStartRow(BatchIndex);
                for (var col = 0; col < Columns; col++)
                {
                    // Once the batch runs out, no further tables are drawn.
                    if (row >= batch.RowCount)
                        break;

                    var painter = new TablePainter
                    {
                        X = rect.X + (colWidth*col) + (col*2.5f),
                        Width = colWidth,

                        Y = rect.Y,
                        Height = rect.Height,
                    };

                    painter.RowHeights[0] = new Row(false, headerHeight);

                    int colIndex;
                    // With time data and ShowDateTime, column 0 holds date/time with width 27 and
                    // column 1 holds the counter with width 10. Otherwise the counter is column 0,
                    // with width 37 when ShowDateTime is set for a batch without time data and 10
                    // when it is not.
                    if (batch.HasDateTime || batch.HasRelativeTime)
                    {
                        if (ShowDateTime)
                        {
                            painter.ColumnWidths[0] = new Column(false, 27);
                            painter.Cells.Add(new CellLocation(0, 0), new CellDetails(AppResources.DateTime, VerticalHeader ? StringAlignment.Near : StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, VerticalHeader, new FontInfo {FontStyle = FontStyle.Bold}));
                            colIndex = 1;
                            painter.ColumnWidths[colIndex] = new Column(false, 10);
                        }
                        else
                        {
                            painter.Columns = ValidColumns.Count + 1;
                            colIndex = 0;
                            painter.ColumnWidths[colIndex] = new Column(false, 10);
                        }
                    }
                    else
                    {
                        painter.Columns = ValidColumns.Count + 1;
                        colIndex = 0;
                        if (ShowDateTime)
                            painter.ColumnWidths[colIndex] = new Column(false, 37);
                        else
                            painter.ColumnWidths[colIndex] = new Column(false, 10);
                    }

                    painter.Cells.Add(new CellLocation(0, colIndex), new CellDetails("#", VerticalHeader ? StringAlignment.Near : StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, VerticalHeader, new FontInfo {FontStyle = FontStyle.Bold}));
                    // colIndex1 is the first data column, which is 1 or 2 depending on whether a
                    // date/time column precedes the counter.
                    var colIndex1 = 1 + colIndex;

                    // Example: 3 data columns with a date/time column and Type shown give 3 + 1 +
                    // 1 + 1 = 6 columns.
                    painter.Columns = ValidColumns.Count + 1 + colIndex + (ShowType ? 1 : 0);

                    for (var i = 0; i < ValidColumns.Count; i++)
                    {
                        var batchCol = batch.GetColumn(ValidColumns[i]);
                        var units = Parent.ParentReport.Batches[BatchIndex].GetUnits(ValidColumns[i]);
                        // Every data column gets the same weight, 1/N, while the date/time,
                        // counter and type columns keep the fixed sizes set above.
                        painter.ColumnWidths[i + colIndex1] = new Column(true, (1/(float) ValidColumns.Count));

                        painter.Cells.Add(new CellLocation(0, i + colIndex1), new CellDetails(GetColumnAndUnitString(batchCol.Name, units.DisplayUnit.ShortName), VerticalHeader ? StringAlignment.Near : StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, VerticalHeader, new FontInfo {FontStyle = FontStyle.Bold}));
                    }

                    if (ShowType)
                    {
                        painter.ColumnWidths[ValidColumns.Count + colIndex1] = new Column(false, 10);
                        painter.Cells.Add(new CellLocation(0, ValidColumns.Count + colIndex1), new CellDetails(AppResources.Type, VerticalHeader ? StringAlignment.Near : StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, VerticalHeader, new FontInfo {FontStyle = FontStyle.Bold}));
                    }

                    // Table row 0 is the header, so readings start at 1. The for loop advances row
                    // once per reading, while the body advances currentRow by the number of table
                    // rows that reading used.
                    var currentRow = 1;
                    for (; currentRow <= Rows; row++)
                    {
                        if (row >= batch.RowCount)
                            break;

                        batch.GetSubBatchInfo(row, out var sbindex, out var sbsubindex);

                        // A sub-index of 0 marks a sub-batch's first reading. The whole five-row
                        // block must fit, otherwise the table ends and this reading opens the next
                        // one. For example, with Rows 20 and currentRow 17, 17 + 4 = 21 > 20, so
                        // the table breaks.
                        if (sbindex != -1 && sbsubindex == 0)
                        {
                            if ((currentRow + SubBatchRows - 1) > Rows)
                                break;

                            var sb = batch.GetSubBatch(sbindex);
                            var stats = sb.Batch.NewStatistics();
                            stats.Update(true);

                            for (var subRow = 0; subRow < SubBatchRows; subRow++)
                            {
                                painter.RowHeights[currentRow] = new Row(false, rowHeight);
                                // The row-type label spans colIndex1 columns, which covers the
                                // date/time and counter columns.
                                painter.Cells.Add(new CellLocation(currentRow, 0), new CellDetails(SubBatchRowTypesEnum.GetName((SubBatchRowTypes)subRow), StringAlignment.Center, StringAlignment.Center, 1, colIndex1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, true, LineColor, XmlColor.FromRgb(0, 0, 0)));

                                if (subRow == 0)
                                {
                                    // The name spans every data column plus the type column when
                                    // it is shown.
                                    painter.Cells.Add(new CellLocation(currentRow, colIndex1), new CellDetails(sb.Name, StringAlignment.Near, StringAlignment.Center, 1, ValidColumns.Count + (ShowType ? 1 : 0), null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, true, LineColor, XmlColor.FromRgb(0, 0, 0)));
                                }
                                else
                                {
                                    for (var i = 0; i < ValidColumns.Count; i++)
                                    {
                                        var statistics = stats.GetBatchColumnStatistics(ValidColumns[i]).GetFormattedStatistics();
                                        var cellString = "";
                                        // Row types without a case here leave the cell empty.
                                        switch ((SubBatchRowTypes)subRow)
                                        {
                                            case SubBatchRowTypes.Mean:
                                                cellString = statistics.Find(x => x.Id == "MEAN").Value;
                                                break;
                                            case SubBatchRowTypes.Minimum:
                                                cellString = statistics.Find(x => x.Id == "MINIMUM").Value;
                                                break;
                                            case SubBatchRowTypes.Maximum:
                                                cellString = statistics.Find(x => x.Id == "MAXIMUM").Value;
                                                break;
                                            case SubBatchRowTypes.StandardDeviation:
                                                cellString = statistics.Find(x => x.Id == "SDEV").Value;
                                                break;
                                        }

                                        painter.Cells.Add(new CellLocation(currentRow, i + colIndex1), new CellDetails(cellString, StringAlignment.Far, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, true, LineColor, XmlColor.FromRgb(0, 0, 0)));
                                    }

                                    if (ShowType)
                                    {
                                        painter.Cells.Add(new CellLocation(currentRow, ValidColumns.Count + colIndex1), new CellDetails("", StringAlignment.Far, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, true, LineColor, XmlColor.FromRgb(0, 0, 0)));
                                    }
                                }

                                // After the block, the same iteration goes on to fit and draw the
                                // sub-batch's first reading below it.
                                currentRow++;
                            }
                        }

                        var reading = batch.GetReading(row);

                        var hasComment = reading.Comment != "";

                        // Example: a commented reading with CommentRows 2 and a position shown
                        // needs 1 + 2 + 1 = 4 table rows.
                        var readingRows = 1;
                        if (hasComment && CommentRows > 0)
                            readingRows += CommentRows;
                        if (ShowLongLat && !double.IsNaN(reading.Latitude) && !double.IsNaN(reading.Longitude))
                            readingRows++;

                        // Breaking leaves row on this reading, so the next table or page starts
                        // with it.
                        if ((currentRow + readingRows - 1) > Rows)
                            break;

                        for (var i = currentRow; i < currentRow + readingRows; i++)
                            painter.RowHeights[i] = new Row(false, rowHeight);

                        var dtString = "";
                        var rowCounterString = "";
                        // Readings for which ShouldIncrementId is false get a blank counter and
                        // time.
                        if (batch.ShouldIncrementId(reading.Flags))
                        {
                            if (reading.HasTime)
                            {
                                if (batch.HasDateTime)
                                    dtString = reading.Time.ToString(Parent.ParentReport);
                                else if (batch.HasRelativeTime)
                                    dtString = new TimeSpan(reading.Time.Ticks).ToString();
                            }

                            rowCounterString = reading.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }

                        var style = FontStyle.Regular;
                        // Readings without the IncludeInStats flag are struck through.
                        if ((reading.Flags & BatchReadingFlags.IncludeInStats) != BatchReadingFlags.IncludeInStats)
                            style |= FontStyle.Strikeout;

                        // The date/time and counter cells span all of the reading's rows, so
                        // comment and position lines sit only under the data columns.
                        if ((batch.HasDateTime || batch.HasRelativeTime) && ShowDateTime)
                            painter.Cells.Add(new CellLocation(currentRow, 0), new CellDetails(dtString, StringAlignment.Center, StringAlignment.Near, readingRows, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null) { NoWrap = true });
                        painter.Cells.Add(new CellLocation(currentRow, colIndex), new CellDetails(rowCounterString, StringAlignment.Center, StringAlignment.Near, readingRows, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));

                        for (var i = 0; i < ValidColumns.Count; i++)
                        {
                            // The colour starts transparent, so IsVisible is false and no fill is
                            // drawn. Only non-NaN values that OutsideLimitForHighlight rates above
                            // or below specification get the light red fill.
                            var outsideColour = XmlColor.FromArgb(0, 0, 0, 0);

                            if (!double.IsNaN(reading[ValidColumns[i]]))
                            {
                                switch (batch.OutsideLimitForHighlight(ValidColumns[i], reading[ValidColumns[i]]))
                                {
                                    case LimitStatus.AboveSpecification:
                                    case LimitStatus.BelowSpecification:
                                        outsideColour = XmlColor.FromRgb(255, 170, 170);
                                        break;
                                }
                            }

                            // With a comment, the bottom border is left off so the value cell runs
                            // into the comment row beneath, which itself has no top border.
                            var topBorder = Borders.Left | Borders.Right | Borders.Top;
                            if (!hasComment)
                                topBorder |= Borders.Bottom;

                            painter.Cells.Add(new CellLocation(currentRow, i + colIndex1), new CellDetails(reading.ToDisplayString(ValidColumns[i]), StringAlignment.Far, StringAlignment.Center, 1, 1, null, topBorder, outsideColour.IsVisible(), outsideColour, XmlColor.FromRgb(0, 0, 0), false, new FontInfo { FontStyle = style }));
                        }

                        if (ShowType)
                            painter.Cells.Add(new CellLocation(currentRow, ValidColumns.Count + colIndex1), new CellDetails(reading.Type, StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));

                        currentRow++;

                        // The comment and position lines span all data columns plus the type
                        // column, starting right after the counter.
                        var endCol = ValidColumns.Count + (ShowType ? 1 : 0);

                        if (hasComment && CommentRows > 0)
                        {
                            painter.Cells.Add(new CellLocation(currentRow, colIndex1), new CellDetails(reading.Comment, StringAlignment.Center, StringAlignment.Near, CommentRows, endCol, null, Borders.Left | Borders.Right | Borders.Bottom, false, null, XmlColor.FromRgb(128, 128, 128)));
                            currentRow += CommentRows;
                        }

                        if (ShowLongLat && !double.IsNaN(reading.Latitude) && !double.IsNaN(reading.Longitude))
                        {
                            painter.Cells.Add(new CellLocation(currentRow, colIndex1), new CellDetails($"{reading.Latitude}° {reading.Longitude}°", StringAlignment.Center, StringAlignment.Near, 1, endCol, null, Borders.Left | Borders.Right | Borders.Bottom, false, null, XmlColor.FromRgb(128, 128, 128)));
                            currentRow++;
                        }
                    }

                    // currentRow is now the first unused row, which equals the number of table
                    // rows used including the header.
                    painter.Rows = currentRow;
                    painter.Draw(gr);
                }
            }
        }

        public string GetColumnAndUnitString(string columnName, string unitName)
        {
            // For example, ("Length", "mm") gives "Length (mm)", and an empty unit gives the name
            // alone.
            if (unitName != "")
                return $"{columnName} ({unitName})";
            return columnName;
        }

        public override void GetEndRow(Dictionary<int, int> maxRow)
        {
            base.GetEndRow(maxRow);

            // GetRowCount returns the first reading not placed, so one less is the last reading
            // placed. For example, starting at 0 and placing 40 readings gives 39. The largest
            // value across items is kept per BatchIndex.
            var rowCount = GetRowCount() - 1;

            if (maxRow.TryGetValue(BatchIndex, out var maxRowValue))
            {
                maxRow[BatchIndex] = Math.Max(maxRowValue, rowCount);
            }
            else
            {
                maxRow.Add(BatchIndex, rowCount);
            }
        }

        public int GetRowCount()
        {
            // This mirrors Draw's loop without drawing and must keep the same fitting rules,
            // otherwise the reported end row would not match what Draw shows.
            var row = Parent.GetBatchStartRow(BatchIndex);

            if (BatchIndex != -1)
            {
                var batch = Parent.ParentReport.Batches[BatchIndex].Batch;

                for (var col = 0; col < Columns; col++)
                {
                    if (row >= batch.RowCount)
                        break;

                    for (var currentRow = 1; currentRow <= Rows; row++)
                    {
                        if (row >= batch.RowCount)
                            break;

                        batch.GetSubBatchInfo(row, out var sbindex, out var sbsubindex);

                        if (sbindex != -1 && sbsubindex == 0)
                        {
                            if ((currentRow + SubBatchRows - 1) > Rows)
                                break;

                            // This advance is the SubBatchRows block, after which the sub-batch's
                            // first reading is fitted just as in Draw.
                            currentRow += 5;
                        }

                        var reading = batch.GetReading(row);

                        var hasComment = reading.Comment != "";

                        var readingRows = 1;
                        if (hasComment && CommentRows > 0)
                            readingRows += CommentRows;
                        if (ShowLongLat && !(double.IsNaN(reading.Latitude) || double.IsNaN(reading.Longitude)))
                            readingRows++;

                        if ((currentRow + readingRows - 1) > Rows)
                            break;

                        currentRow += readingRows;
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// This selects indexes 0 through ColumnCount - 1 in order.
        /// </summary>
        public void SelectAllColumns()
        {
            if (BatchIndex != -1)
            {
                ValidColumns.Clear();

                for (var i = 0; i < Parent.ParentReport.Batches[BatchIndex].Batch.ColumnCount; i++)
                    ValidColumns.Add(i);
            }
        }

        public void SelectAllVisibleColumns()
        {
            if (BatchIndex != -1)
            {
                ValidColumns.Clear();
                // This uses the batch's own list of visible column indexes.
                ValidColumns.AddRange(Parent.ParentReport.Batches[BatchIndex].Batch.GetVisibleColumnIndexes());
            }
        }

        public void SelectColumns(int[] columns)
        {
            if (BatchIndex != -1)
            {
                ValidColumns.Clear();
                // The given indexes are copied as they are, so order and repeats carry through to
                // the table columns.
                ValidColumns.AddRange(columns);
            }
        }
    }
}
