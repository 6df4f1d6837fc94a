/*
 * Draws a table of per-position statistics for a multi-collect batch, taking the batch from the
 * parent report through BatchIndex. Draw first walks the batch's readings twice. The first pass
 * accumulates count, sum, maximum and minimum for each reading position and column, and the means
 * are then computed. The second pass accumulates squared deviations from those means, which become
 * sample standard deviations. It then fills a TablePainter with a bold header row and one row for
 * each pair of reading position and visible column, starting at StartReading and limited to Rows
 * data rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OxyPlot;
using TalriZa.Portable;

namespace TalriZa.Model
{
/// <summary>
/// Report item that show a table with collected readings
/// </summary>
public class ReportItemCollectReadingTable : ReportItemBase
    { 
	    /// <summary>
	    /// Parameterless constructor; the properties keep their defaults, so BatchIndex is 0 until
	    /// set.
	    /// </summary>
	    public ReportItemCollectReadingTable()
	    {
	    }
	    public ReportItemCollectReadingTable(ReportPage parent):base(parent)
	    {
	    }

	    /// <summary>
	    /// Start reading
	    /// </summary>
	    public int StartReading { get; set; }
		
	    /// <summary>
	    /// Rows in page
	    /// </summary>
	    public int Rows { get; set; }		
		
	    /// <summary>
	    /// Batch index
	    /// </summary>
	    public int BatchIndex { get; set; }

        /// <summary>
        /// Gets batch
        /// </summary>
        protected Batch Batch
        {
            get
            {
                // A BatchIndex of -1 yields no batch, and Draw then skips all content.
                if (BatchIndex != -1)
                    return Parent.ParentReport.Batches[BatchIndex].Batch;
                else
                    return null;
            }
        }

        /// <summary>
        /// Check if item has to be deleted with batch
        /// </summary>
        /// <param name="batchIndex">deleted batch index</param>
        /// <returns>False if the item has to be deleted</returns>
        public override bool DeleteBatch(int batchIndex)
        {
            // The return value is inverted: false means this item belongs to the deleted batch,
            // and true means it is kept.
            if (batchIndex == BatchIndex)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Draw item contents
        /// </summary>
        /// <param name="gr">Graphics context</param>
        public override void Draw(IPDFRenderContext gr)
	    {
            // Draw base
            base.Draw(gr);
 
            // get batch
            Batch Batch = this.Batch;

            // get area in graphics
            System.Drawing.RectangleF draw_bounds = ReportItemBase.GetNormalizedRectangle(Rectangle);

            // If there are reading and visible elements
            if (draw_bounds.Width > 0 && draw_bounds.Height > 0 && Batch != null && Batch.HasMultiCollect)
            {
                // Get multi collect object with reading info
                MultiCollect MultiCollect = Batch.MultiCollect;
                
                // create painter
                TablePainter painter = new TablePainter();
                // The table fills the normalized item rectangle.
                painter.X = draw_bounds.X;
                painter.Y = draw_bounds.Y;
                painter.Width = draw_bounds.Width;
                painter.Height = draw_bounds.Height;

                // Set area
                painter.Rows = Rows+1;
                // One header row plus Rows data rows, each getting an equal fraction 1/(Rows+1) of
                // the height; with Rows 20, each row gets 1/21.
                painter.Columns = 6;
                painter.RowHeights.Clear();
                for (int i = 0; i < painter.Rows; i++)
                    painter.RowHeights[i] = new Row(true, (1.0f / painter.Rows));
                // The label and count columns use the flag false with values 15 and 25, and the
                // four statistic columns share 0.25 each with the flag true, the same flag the
                // fractional row heights use.
                painter.ColumnWidths.Clear();              
                painter.ColumnWidths[0] = new Column(false, 15.0f);                
                painter.ColumnWidths[1] = new Column(false, 25.0f);                                
                painter.ColumnWidths[2] = new Column(true, 0.25f);
                painter.ColumnWidths[3] = new Column(true, 0.25f);
                painter.ColumnWidths[4] = new Column(true, 0.25f);
                painter.ColumnWidths[5] = new Column(true, 0.25f);

                // clear cells collections
                painter.Cells.Clear();

                // Statiscs
                Dictionary<int, IBatchReading> readings = Batch.GetReadings(0);
                // Rows of this array are reading positions and columns are all batch columns, not
                // only visible ones. Struct elements start zeroed, so Count, Sum and Sdev begin at
                // 0.
                CollectReadingInfo[,] collect_reading_info = new CollectReadingInfo[MultiCollect.TotalReadingCount, Batch.ColumnCount];
                for (int r = 0; r < MultiCollect.TotalReadingCount; r++)
                    for (int c = 0; c < Batch.ColumnCount; c++)
                    {
                        // Sentinels let the first reading replace both extremes; a position with
                        // no readings keeps them and displays them as they are.
                        collect_reading_info[r, c].Minimum = double.MaxValue;
                        collect_reading_info[r, c].Maximum = double.MinValue;
                    }

                // Mean
                int reducedIndex = 0;
				// First pass. Only readings with Id > 0 count, and each valid reading goes to the
				// next position in turn, wrapping after TotalReadingCount. With 3 positions, valid
				// readings 0 to 6 go to positions 0,1,2,0,1,2,0, so position 0 gets Count 3.
				for (int i = 0; i < readings.Count; i++)
				{
                    // Looks up the dictionary by key i, so keys are expected to run from 0 to
                    // Count-1.
                    IBatchReading Reading = readings[i];
					// If reading is valid
					if (Reading.Id > 0)
					{
						// Add to statistics (Mean, Sum, Maximum and Minimum)
						for (int c = 0; c < Batch.ColumnCount; c++)
						{
							collect_reading_info[reducedIndex, c].Count++;
							collect_reading_info[reducedIndex, c].Sum += Reading[c];

							// Running maximum and minimum per position and column.
							if (collect_reading_info[reducedIndex, c].Maximum < Reading[c])
								collect_reading_info[reducedIndex, c].Maximum = Reading[c];
							if (collect_reading_info[reducedIndex, c].Minimum > Reading[c])
								collect_reading_info[reducedIndex, c].Minimum = Reading[c];
	                    }
                        //Increase reduced index
                        reducedIndex++;
                        // If it's last reading index is restarted
                        if (reducedIndex == MultiCollect.TotalReadingCount)
                            reducedIndex = 0;
					}
				}
                // Calculate Mean
                for (int r = 0; r < MultiCollect.TotalReadingCount; r++)
                    for (int i = 0; i < Batch.ColumnCount; i++)
                        if (collect_reading_info[r, i].Count > 0)
                            collect_reading_info[r, i].Mean =
                                collect_reading_info[r, i].Sum / collect_reading_info[r, i].Count;
                // Standard deviation
                reducedIndex = 0;
				// Second pass, using the same wrap order as the first so each reading meets the
				// mean of its own position; the means must already be computed.
				for (int i = 0; i < readings.Count; i++)
				{
                    IBatchReading reading = readings[i];
					// If reading is valid
					if (reading.Id > 0)
					{
						// Add to standard deviation sum
						for (int c = 0; c < Batch.ColumnCount; c ++)
							collect_reading_info[reducedIndex, c].Sdev +=
								((reading[c] - collect_reading_info[reducedIndex, c].Mean) *
								(reading[c] - collect_reading_info[reducedIndex, c].Mean));
                        //Increase reduced index
                        reducedIndex++;
                        // If it's last reading index is restarted
                        if (reducedIndex == MultiCollect.TotalReadingCount)
                            reducedIndex = 0;
					}
				}
                // Calculate sdev
                for (int r = 0; r < MultiCollect.TotalReadingCount; r ++)
					for (int i = 0; i < Batch.ColumnCount; i ++)
						if (collect_reading_info[r, i].Count > 1)
							collect_reading_info[r, i].Sdev =
								Math.Sqrt(collect_reading_info[r, i].Sdev / (collect_reading_info[r, i].Count - 1));

                // Create first row
                painter.Cells[new CellLocation(0, 0)] = new CellDetails("", 
                    StringAlignment.Center, StringAlignment.Center, 1, 1,
                    null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                    false, null, null, false,
                    new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Bold});
                // The header cells hold the localized labels for count, mean, standard deviation,
                // maximum and minimum; the corner cell above the reading labels is empty.
                painter.Cells[new CellLocation(0, 1)] = new CellDetails(AppResources.ReadingCount,
                    StringAlignment.Center, StringAlignment.Near, 1, 1,
                    null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                    false, null, null, false,
                    new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Bold});
                painter.Cells[new CellLocation(0, 2)] = new CellDetails(AppResources.Mean,
                    StringAlignment.Center, StringAlignment.Center, 1, 1,
                    null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                    false, null, null, false,
                    new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Bold});
                painter.Cells[new CellLocation(0, 3)] = new CellDetails(AppResources.StandardDeviation,
                    StringAlignment.Center, StringAlignment.Near, 1, 1,
                    null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                    false, null, null, false,
                    new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Bold});
                painter.Cells[new CellLocation(0, 4)] = new CellDetails(AppResources.Maximum,
                    StringAlignment.Center, StringAlignment.Near, 1, 1,
                    null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                    false, null, null, false,
                    new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Bold});
                painter.Cells[new CellLocation(0, 5)] = new CellDetails(AppResources.Minimum,
                    StringAlignment.Center, StringAlignment.Near, 1, 1,
                    null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                    false, null, null, false,
                    new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Bold});

                // Get sortet column indexes
                int[] sorted_columns = Batch.GetVisibleColumnIndexes();

                // get start index
                int visibleReading = StartReading;

                // Create table      
                int tableColumn = 0;
                // Each reading position takes one row per visible column. A position that would
                // not fully fit stops the table. With Rows 20 and 3 visible columns, positions
                // start at rows 0,3,…,15; at row 18, 18+3 > 20, so 6 positions fill 18 rows. This
                // matches the 20/3 = 6 readings per page that the summary report advances by.
                for (int r = 0; r < this.Rows; r ++)
                {
                    // Skip lines when partial lines of maximum lines
                    if (tableColumn == 0 && r + sorted_columns.Length > Rows)
                        break;
                    
                    // Once all positions are shown, the remaining rows stay empty, but the loop
                    // still runs to its end.
                    if (visibleReading < MultiCollect.TotalReadingCount &&
                        tableColumn < sorted_columns.Length)
                    {
                        // Get column
                        BatchColumn Column = Batch.GetColumn(sorted_columns[tableColumn]);

						// Get base units
						BaseUnits BaseUnits = Column.GetUnits();

                        // The 1-based reading number is prefixed to the column name only when
                        // several columns are visible; with a single column the number alone
                        // identifies the row.
                        if (sorted_columns.Length > 1)
                            painter.Cells[new CellLocation(r + 1, 0)] = new CellDetails(string.Format("{0} {1}", 1 + visibleReading, Column.Name),
                                StringAlignment.Center, StringAlignment.Center, 1, 1, null,
                                Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                                false, null);
                        else
                            painter.Cells[new CellLocation(r + 1, 0)] = new CellDetails(string.Format("{0}", 1 + visibleReading),
                                StringAlignment.Center, StringAlignment.Center, 1, 1, null,
                                Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                                false, null);

						// The statistics array is indexed by the real column index taken from
						// sorted_columns, not by the visible position.
						CollectReadingInfo info = collect_reading_info[visibleReading, sorted_columns[tableColumn]];

						painter.Cells[new CellLocation(r + 1, 1)] = new CellDetails(info.Count.ToString(),
	                        StringAlignment.Center, StringAlignment.Center, 1, 1, null,
	                        Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
	                        false, null, null, false,
	                        new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Regular});
						painter.Cells[new CellLocation(r + 1, 2)] = new CellDetails(BaseUnits.ToDisplayStringWithUnit(info.Mean),
							StringAlignment.Center, StringAlignment.Center, 1, 1, null,
							Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
							false, null, null, false,
							new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Regular});
						// Standard deviation is formatted with the statistic formatter, while
						// mean, maximum and minimum use the display formatter.
						painter.Cells[new CellLocation(r + 1, 3)] = new CellDetails(BaseUnits.ToStatisticStringWithUnit(info.Sdev),
							StringAlignment.Center, StringAlignment.Center, 1, 1, null,
							Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
							false, null, null, false,
							new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Regular});
						painter.Cells[new CellLocation(r + 1, 4)] = new CellDetails(BaseUnits.ToDisplayStringWithUnit(info.Maximum),
							StringAlignment.Center, StringAlignment.Center, 1, 1, null,
							Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
							false, null, null, false,
							new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Regular});
						painter.Cells[new CellLocation(r + 1, 5)] = new CellDetails(BaseUnits.ToDisplayStringWithUnit(info.Minimum),
							StringAlignment.Center, StringAlignment.Center, 1, 1, null,
							Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
							false, null, null, false,
							new FontInfo() { FontSize = 12, FontStyle = TalriZa.FontStyle.Regular});
    					}

                    // Move to the next visible column; after the last one, wrap to the first
                    // column and advance to the next reading position.
                    tableColumn++;
                    if (tableColumn == sorted_columns.Length)
                    {
                        tableColumn = 0;
                        visibleReading++;
                    }
                }

                // Draw painter
                painter.Draw(gr);
            }
        }

        /// <summary>
        /// Collect reading statistic info
        /// </summary>
        public struct CollectReadingInfo
        {
            /// <summary>
            /// Number of valid readings that fell on this position.
            /// </summary>
            public int Count;
            public double Mean;
            /// <summary>
            /// Holds the running sum of squared deviations until the final step divides by Count-1
            /// and takes the root. With Count 1 the sum is 0, because the single value equals its
            /// mean, so it stays 0.
            /// </summary>
            public double Sdev;
            public double Maximum;
            public double Minimum;
            /// <summary>
            /// Accumulated in the first pass and used only to compute Mean.
            /// </summary>
            public double Sum;
        }
    }
}
