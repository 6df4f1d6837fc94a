/*
 * Lays out one batch's adhesion readings as side-by-side table panels inside the item's rectangle,
 * one TablePainter per panel. Draw walks the readings from the page's start row for the batch and
 * fills each panel until its row budget runs out, so the next panel continues with the reading
 * that did not fit. A reading takes a fixed block of rows holding its id, values, attribute text
 * and a pull chart with an optional photo. Each new sub-batch gets a summary block first.
 * GetRowCount repeats the same paging without drawing, so GetEndRow can tell the report how far
 * this item got.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using readingList = System.Collections.Generic.List<string[]>;
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
	public class ReportItemAdhesionReadings : ReportItemBox
	{
		/// <summary>
		/// Logical plot width in OxyPlot units for each pull chart; the height is derived from the
		/// cell's aspect ratio.
		/// </summary>
		const int PointsChartWidth = 480;
		/// <summary>
		/// Grid rows used by each reading, which gives the chart and photo cell its height. The
		/// attribute column is also this many row heights wide.
		/// </summary>
		const int ReadingItemRows = 7;
		/// <summary>
		/// Rows in a sub-batch summary block, one for each SubBatchRowTypes value from 0 upward.
		/// </summary>
		const int SubBatchRows = 5;

		// Public members
		public int BatchIndex { get; set; } = -1;
		/// <summary>
		/// Rows a reading's comment spans. Zero suppresses comments.
		/// </summary>
		public int CommentRows { get; set; } = 1;
		/// <summary>
		/// Batch column indexes to show, in display order.
		/// </summary>
		public List<int> ValidColumns { get; set; } = new List<int>();
		public bool VerticalHeader { get; set; } = true;

		/// <summary>
		/// The light grey LineColor is also used as the fill of the sub-batch summary cells.
		/// </summary>
		public ReportItemAdhesionReadings()
		{
			Border = Borders.None;
			LineColor = XmlColor.FromRgb(224, 224, 224);
		}

		public ReportItemAdhesionReadings(ReportPage parent) : base(parent)
		{
			Border = Borders.None;
			LineColor = XmlColor.FromRgb(224, 224, 224);
		}

		public int Columns { get; set; }
		public int Rows { get; set; }
		public bool ShowDateTime { get; set; }

		/// <summary>
		/// Converts millimetres to PDF points (72 / 25.4). The rectangle coordinates are in
		/// millimetres.
		/// </summary>
		public double MMToPoints(double mmValue)
		{
			return mmValue * 2.83465;
		}

		public override void Draw(IPDFRenderContext gr)
		{
			base.Draw(gr);

			var r = GetNormalizedRectangle(Rectangle);

			if (BatchIndex != -1)
			{
				// A BatchIndex of -1 means no batch is assigned, so only the base box is drawn.
				Batch batch = Parent.ParentReport.Batches[BatchIndex].Batch;

				// Panels are separated by 2.5 units. For example, with Columns = 3 the total gap
				// is 5.
				float gap = 0;
				if (Columns > 0)
					gap = 2.5f * (Columns - 1);

				float width = (r.Width - gap) / Columns;
				float rowHeight;
				float titleHeight;
				// With a vertical header the title row takes 12/Rows of the height. For example,
				// with Height 240 and Rows 48, titleHeight is 60 and rowHeight is (240 - 60) / 48
				// = 3.75.
				if (VerticalHeader)
				{
					titleHeight = r.Height / Rows * 12;
					rowHeight = (r.Height - titleHeight) / Rows;
				}
				else
				{
					// A horizontal header is just one extra row of the same height.
					rowHeight = r.Height / (Rows + 1);
					titleHeight = rowHeight;
				}

				// The readingIndex is shared across panels, so each panel resumes where the
				// previous one stopped.
				int readingIndex = Parent.GetBatchStartRow(BatchIndex);
				for (int i = 0; i < Columns; i++)
				{
					// Panels after the readings run out are left empty.
					if (readingIndex < batch.RowCount)
					{
						TablePainter tp = new TablePainter();
						tp.X = r.X + (width * i) + (i * 2.5f);
						tp.Width = width;
						tp.Y = r.Y;
						tp.Height = r.Height;

						tp.RowHeights[0] = new Row(false, titleHeight);

						int colOffset;
						// The date/time column is shown only when both the batch has times and
						// ShowDateTime is set. The id column then moves to index 1.
						if ((batch.HasDateTime || batch.HasRelativeTime) && ShowDateTime)
						{
							tp.ColumnWidths[0] = new Column(false, 27);
							tp.Cells.Add(new CellLocation(0, 0),
									new CellDetails(AppResources.DateTime, VerticalHeader ? StringAlignment.Near : StringAlignment.Center, StringAlignment.Near, 1, 1,
											null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, VerticalHeader, new FontInfo { FontStyle = FontStyle.Bold }));
							colOffset = 1;
							tp.ColumnWidths[colOffset] = new Column(false, 10);
						}
						else
						{
							// Without batch times, ShowDateTime only widens the id column from 10
							// to 37.
							tp.Columns = ValidColumns.Count + 1;
							colOffset = 0;
							if (ShowDateTime)
								tp.ColumnWidths[colOffset] = new Column(false, 37);
							else
								tp.ColumnWidths[colOffset] = new Column(false, 10);
						}

						tp.Cells.Add(new CellLocation(0, colOffset),
								new CellDetails("#", VerticalHeader ? StringAlignment.Near : StringAlignment.Center, StringAlignment.Near, 1, 1,
										null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, VerticalHeader, new FontInfo { FontStyle = FontStyle.Bold }));

						// The value columns start right after the id column.
						int firstValidColumnPosition = colOffset + 1;
						tp.Columns = ValidColumns.Count + 1 + colOffset;

						int attributeColumn = -1;
						// The attribute column comes after all the value columns, and the chart
						// column follows it.
						attributeColumn = tp.Columns;

						tp.Cells.Add(new CellLocation(0, attributeColumn),
								new CellDetails(AppResources.Attribute, StringAlignment.Near,
										StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null) { Vertical = VerticalHeader });
						tp.ColumnWidths[attributeColumn] = new Column(false, rowHeight * ReadingItemRows);

						tp.Columns++;
						tp.Cells.Add(new CellLocation(0, attributeColumn + 1),
								new CellDetails(AppResources.PullChartAndPhoto, StringAlignment.Near,
										StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null) { Vertical = VerticalHeader });
						// The chart cell is twice as wide as the attribute cell, giving room for
						// the chart and the photo side by side.
						tp.ColumnWidths[attributeColumn + 1] = new Column(false, rowHeight * ReadingItemRows * 2);
						tp.Columns++;

						for (int i2 = 0; i2 < ValidColumns.Count; i2++)
						{
							var column = batch.GetColumn(ValidColumns[i2]);
							BaseUnits baseUnits = Parent.ParentReport.Batches[BatchIndex].GetUnits(ValidColumns[i2]);
							// The value columns share the remaining width equally.
							tp.ColumnWidths[i2 + firstValidColumnPosition] = new Column(true, 1.0f / ValidColumns.Count);
							tp.Cells.Add(new CellLocation(0, i2 + firstValidColumnPosition),
									new CellDetails(GetColumnAndUnitString(column.Name, baseUnits.DisplayUnit.ShortName), VerticalHeader ? StringAlignment.Near : StringAlignment.Center,
											StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, VerticalHeader, new FontInfo { FontStyle = FontStyle.Bold }));
						}

						// Row 0 is the header. The row variable is always the next free row.
						int row = 1;
						while (row <= Rows && readingIndex < batch.RowCount)
						{
							batch.GetSubBatchInfo(readingIndex, out int subBatchIndex, out int readingIndexSubBatch);
							// A summary block is inserted only before the first reading of a
							// sub-batch.
							if (subBatchIndex != -1 && readingIndexSubBatch == 0)
							{
								// If the block does not fit, the loop stops and readingIndex is
								// not advanced, so the next panel starts with this reading.
								if ((row + SubBatchRows) > Rows)
									break;

								SubBatch sb = batch.GetSubBatch(subBatchIndex);
								var stats = sb.Batch.NewStatistics();
								// Statistics are computed from the sub-batch's own readings.
								stats.Update(true);
								for (int j = 0; j < SubBatchRows; j++)
								{
									tp.RowHeights[row] = new Row(false, rowHeight);
									tp.Cells.Add(new CellLocation(row, 0),
											new CellDetails(SubBatchRowTypesEnum.GetName((SubBatchRowTypes)j), StringAlignment.Center, StringAlignment.Center, 1, firstValidColumnPosition,
													null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, true, LineColor, XmlColor.FromRgb(0, 0, 0), false, null));

									// The first summary row shows the sub-batch name in place of
									// any statistic.
									if (j == 0)
									{
										tp.Cells.Add(new CellLocation(row, firstValidColumnPosition),
												new CellDetails(sb.Name, StringAlignment.Near, StringAlignment.Center, 1, batch.ColumnCount,
														null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, true, LineColor, XmlColor.FromRgb(0, 0, 0), false, null));
									}
									else
									{
										for (int c = 0; c < ValidColumns.Count; c++)
										{
											var formatted = stats.GetBatchColumnStatistics(ValidColumns[c]).GetFormattedStatistics();
											string statValue = "";
											// Statistics are found by id in the formatted list.
											// Rows with no matching case stay empty.
											switch ((SubBatchRowTypes)j)
											{
												case SubBatchRowTypes.Mean:
													statValue = formatted.Find(x => x.Id == "MEAN").Value;
													break;
												case SubBatchRowTypes.Minimum:
													statValue = formatted.Find(x => x.Id == "MINIMUM").Value;
													break;
												case SubBatchRowTypes.Maximum:
													statValue = formatted.Find(x => x.Id == "MAXIMUM").Value;
													break;
												case SubBatchRowTypes.StandardDeviation:
													statValue = formatted.Find(x => x.Id == "SDEV").Value;
													break;
												default:
													break;
											}

											tp.Cells.Add(new CellLocation(row, c + firstValidColumnPosition),
													new CellDetails(statValue, StringAlignment.Far, StringAlignment.Center, 1, 1,
															null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, true, LineColor, XmlColor.FromRgb(0, 0, 0), false, null));

										}
									}
									row++;
								}
							}

							if (batch.GetReading(readingIndex) is AdhesionBatchReading reading)
							{
								bool includeComment = reading.Comment != "";
								int rowSpan = 1;
								int minRowSpan = 1;

								// A comment can only make the block taller than ReadingItemRows,
								// never shorter.
								if (includeComment && CommentRows > 0)
								{
									minRowSpan = Math.Max(CommentRows, minRowSpan);
								}

								minRowSpan = Math.Max(ReadingItemRows, minRowSpan);
								rowSpan = ReadingItemRows;

								// A reading whose block would pass Rows is left for the next
								// panel.
								if ((row + rowSpan) > Rows)
									break;

								for (int r2 = row; r2 < (row + rowSpan); r2++)
									tp.RowHeights[r2] = new Row(false, rowHeight);

								string idString = "";
								string dateTimeString = "";
								// Readings that do not increment the id show neither an id nor a
								// time.
								if (batch.ShouldIncrementId(reading.Flags))
								{
									if (reading.HasTime)
									{
										if (batch.HasDateTime)
										{
											dateTimeString = reading.Time.ToString(CultureInfo.CurrentCulture);
										}
										else if (batch.HasRelativeTime)
										{
											// Relative times keep their elapsed span in Ticks and
											// are shown as a TimeSpan.
											dateTimeString = new TimeSpan(reading.Time.Ticks).ToString();
										}
									}

									idString = reading.Id.ToString(CultureInfo.InvariantCulture);
								}

								FontStyle fontStyle = FontStyle.Regular;
								// Readings excluded from statistics are struck through.
								if ((reading.Flags & BatchReadingFlags.IncludeInStats) != BatchReadingFlags.IncludeInStats)
									fontStyle |= FontStyle.Strikeout;

								if ((batch.HasDateTime || batch.HasRelativeTime) && ShowDateTime)
								{
									tp.Cells.Add(new CellLocation(row, 0),
											new CellDetails(dateTimeString, StringAlignment.Center, StringAlignment.Near, rowSpan, 1,
													null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null) { NoWrap = true });
								}

								tp.Cells.Add(new CellLocation(row, colOffset),
										new CellDetails(idString, StringAlignment.Center, StringAlignment.Near, rowSpan, 1,
												null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));

								for (int i2 = 0; i2 < ValidColumns.Count; i2++)
								{
									// A fully transparent colour is not visible, so the cell gets
									// no fill unless a limit is broken. NaN values skip the limit
									// check.
									XmlColor highlightColor = XmlColor.FromArgb(0, 0, 0, 0);
									if (!double.IsNaN(reading[ValidColumns[i2]]))
									{
										LimitStatus status = batch.OutsideLimitForHighlight(ValidColumns[i2], reading[ValidColumns[i2]]);
										if (status == LimitStatus.AboveSpecification || status == LimitStatus.BelowSpecification)
										{
											highlightColor = XmlColor.FromRgb(255, 170, 170);
										}
									}

									// The bottom border is dropped when a comment follows, so the
									// value cells join the comment cell below.
									Borders borders = Borders.Left | Borders.Right | Borders.Top;
									if (!includeComment)
										borders |= Borders.Bottom;

									tp.Cells.Add(new CellLocation(row, i2 + firstValidColumnPosition),
											new CellDetails(reading.ToDisplayString(ValidColumns[i2]), StringAlignment.Far, StringAlignment.Center, rowSpan, 1,
													null, borders, highlightColor.IsVisible(), highlightColor, XmlColor.FromRgb(0, 0, 0), false, new FontInfo{ FontStyle = fontStyle }));
								}

								tp.Cells.Add(new CellLocation(row, attributeColumn),
										new CellDetails(reading.AttributeString, StringAlignment.Center,
												StringAlignment.Near, rowSpan, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));

								tp.Cells.Add(new CellLocation(row, attributeColumn + 1),
										new CellDetails("", StringAlignment.Center,
												StringAlignment.Near, rowSpan, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null)
										{
											CustomCellDraw = (cr, cl) =>
											{
												// The cell is inset on every side by a tenth of its
												// height.
												float imageGap = cr.Height / 10;

												var image = reading.GetImage();

												cr.Inflate(new SizeF(-imageGap, -imageGap));

												if (image != null)
												{
													// When a photo exists, the chart takes the left half
													// and the photo is centred in the right half, 4
													// units across. For example, with an inset width of
													// 100 and height of 40, the chart gets 48.
													cr.Width = (cr.Width / 2) - 2;

													OxyImageRaw rawImage = new OxyImageRaw(image);
													float scale;
													float widthScale = cr.Width / rawImage.Width;
													float heightScale = cr.Height / rawImage.Height;
													// The photo is scaled by the smaller ratio to keep
													// its aspect. For example, a 200x100 image in 48x40
													// scales by 0.24 to 48x24, placed at X+52 and Y+8.
													if (heightScale < widthScale)
														scale = heightScale;
													else
														scale = widthScale;

													float imageWidth = rawImage.Width * scale;
													float imageHeight = rawImage.Height * scale;

													float imageX = cr.X + cr.Width + 4 + (cr.Width / 2 - imageWidth / 2);
													float imageY = cr.Y + (cr.Height / 2 - imageHeight / 2);

													gr.DrawImage(rawImage, imageX, imageY, imageWidth, imageHeight, 1.0, false);
												}

												const int containerWidth = PointsChartWidth;
												// The viewport maps the millimetre cell to a
												// 480-wide plot area whose height follows the cell's
												// height-to-width ratio.
												double containerHeight = PointsChartWidth * (cr.Height / cr.Width);
												gr.SetViewport(MMToPoints(cr.Left), MMToPoints(cr.Top), MMToPoints(cr.Width), MMToPoints(cr.Height), containerWidth, containerHeight, false);

												// The finally block restores the viewport even if
												// building or rendering the chart throws, so later
												// drawing is not distorted.
												try
												{
													var model = reading.GetPullChartModel(false);
													((IPlotModel)model).Update(true);
													((IPlotModel)model).Render(gr, containerWidth, containerHeight);
												}
												finally
												{
													gr.RestoreViewport();
												}

												return true;
											}
										});

								// The comment cell starts one row below the reading's first row
								// and spans the value columns, in grey text.
								if (includeComment && CommentRows > 0)
								{
									tp.Cells.Add(new CellLocation(row + 1, firstValidColumnPosition),
											new CellDetails(reading.Comment, StringAlignment.Center, StringAlignment.Near, CommentRows, ValidColumns.Count,
													null, Borders.Left | Borders.Right | Borders.Bottom, false, null, XmlColor.FromRgb(128, 128, 128), false, null));
								}

								row += minRowSpan;
							}

							// readingIndex advances even for readings that are not adhesion
							// readings, which are skipped without taking rows.
							readingIndex++;
						}

						// The row count is set to the rows actually used, including the header.
						tp.Rows = row;
						tp.Draw(gr);
					}
				}
			}
		}
		/// <summary>
		/// Appends the unit in parentheses only when one is given. For example, "Force" with "N"
		/// gives "Force (N)".
		/// </summary>
		public string GetColumnAndUnitString(string columnName, string unitName)
		{
			if (unitName != "")
				return $"{columnName} ({unitName})";

			return columnName;
		}

		/// <summary>
		/// Records, per batch, the last reading index any item has shown. The largest value wins
		/// when several items use the same batch.
		/// </summary>
		public override void GetEndRow(Dictionary<int, int> maxRow)
		{
			base.GetEndRow(maxRow);

			int rowCount = GetRowCount() - 1;
			if (!maxRow.TryGetValue(BatchIndex, out int oldRowCount))
				maxRow.Add(BatchIndex, rowCount);
			else
				maxRow[BatchIndex] = Math.Max(oldRowCount, rowCount);
		}

		/// <summary>
		/// Runs the same paging as Draw without drawing. It returns the index of the first reading
		/// not placed, or the start row when no batch is assigned.
		/// </summary>
		public int GetRowCount()
		{
			int readingIndex = Parent.GetBatchStartRow(BatchIndex);
			if (BatchIndex != -1)
			{
				Batch batch = Parent.ParentReport.Batches[BatchIndex].Batch;

				for (int i = 0; i < Columns; i++)
				{
					if (readingIndex < batch.RowCount)
					{
						int row = 1;
						while (row <= Rows && readingIndex < batch.RowCount)
						{
							batch.GetSubBatchInfo(readingIndex, out int subBatchIndex, out int readingIndexSubBatch);
							if (subBatchIndex != -1 && readingIndexSubBatch == 0)
							{
								if ((row + SubBatchRows) > Rows)
									break;

								// The summary block only uses rows here, since no cells are built.
								row += SubBatchRows;
							}

							var reading = batch.GetReading(readingIndex) as AdhesionBatchReading;
							bool includeComment = reading.Comment != "";
							int rowSpan = 1;
							int minRowSpan = 1;

							if (includeComment && CommentRows > 0)
							{
								minRowSpan = Math.Max(CommentRows, minRowSpan);
							}

							minRowSpan = Math.Max(ReadingItemRows, minRowSpan);
							rowSpan = ReadingItemRows;

							if ((row + rowSpan) > Rows)
								break;

							row += rowSpan;
							readingIndex++;
						}
					}
				}
			}

			return readingIndex;
		}
		/// <summary>
		/// Each selector replaces ValidColumns only when a batch is assigned. Otherwise the list is
		/// left as it is.
		/// </summary>
		public void SelectAllColumns()
		{
			if (BatchIndex != -1)
			{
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
				ValidColumns.AddRange(Parent.ParentReport.Batches[BatchIndex].Batch.GetVisibleColumnIndexes());
			}
		}

		public void SelectColumns(int[] columns)
		{
			if (BatchIndex != -1)
			{
				ValidColumns.Clear();
				ValidColumns.AddRange(columns);
			}
		}
	}
}
