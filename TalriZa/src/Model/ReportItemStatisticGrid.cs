namespace TalriZa.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using OxyPlot;
    using System.Drawing;

    /// <summary>
    /// The class detailing a report statistic grid item
    /// </summary>
    public class ReportItemStatisticGrid : ReportItemBase
    {
        /// <summary>
        /// Fill colour of grid cells
        /// </summary>
        public XmlColor CellFillColor { get; set; } = XmlColor.FromRgb(255, 255, 255);

        /// <summary>
        /// Line colour of grid cells
        /// </summary>
        public XmlColor CellLineColor { get; set; } = XmlColor.FromRgb(224, 224, 224);

        /// <summary>
        /// The list of grid cells
        /// </summary>
        public List<StatisticGridCell> Cells { get; set; } = new List<StatisticGridCell>();

        /// <summary>
        /// Colour of the text in the grid
        /// </summary>
        public XmlColor FontColor { get; set; } = XmlColor.FromRgb(0, 0, 0);

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportItemStatisticGrid()
        {
        }

        /// <summary>
        /// Constructor(requires parent item)
        /// </summary>
        /// <param name="parent">the parent item</param>
        public ReportItemStatisticGrid(ReportPage parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Number of data columns
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        /// Indicates if the cells should be drawn with a fill
        /// </summary>
        public bool DrawCellFill { get; set; }

        /// <summary>
        /// Indicates if the cells should be drawn with an outline
        /// </summary>
        public bool DrawCellLine { get; set; }

        /// <summary>
        /// Name of the font to use
        /// </summary>
        public string FontName { get; set; }

        /// <summary>
        /// The size of the text in the grid
        /// </summary>
        public float FontSize { get; set; }

        /// <summary>
        /// Indicates if there is a gap between each column
        /// </summary>
        public bool GapBetweenColumns { get; set; }

        /// <summary>
        /// Width ratio of the header column cells
        /// </summary>
        public float HeaderRatio { get; set; }

        /// <summary>
        /// Indicates if rows void of data should be hidden
        /// </summary>
        public bool HideEmptyRows { get; set; }

        /// <summary>
        /// Batch to persist throughout addition of cell links
        /// </summary>
        public int InitialBatch { get; set; }

        /// <summary>
        /// Column to persist throughout addition of cell links
        /// </summary>
        public int InitialColumn { get; set; }

        /// <summary>
        /// Measurement tag to persist throughout addition of cell links
        /// </summary>
        public string InitialTag { get; set; }

        /// <summary>
        /// Number of data rows
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// The title of the grid
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The deletion of batch handling
        /// </summary>
        /// <param name="batchIndex">the batch index to be deleted</param>
        /// <returns>delete success state</returns>
        public override bool DeleteBatch(int batchIndex)
        {
            // Walks backwards so that RemoveAt does not shift the cells still to be checked; a
            // forward loop would skip the cell after each removal.
            for (var i = this.Cells.Count - 1; i >= 0; i--)
            {
                // A cell is dropped when its link depends on the batch in any way, so the grid
                // never points at a batch index that no longer exists.
                if (this.Parent.ParentReport.GetLink(this.Cells[i].Link).UsesBatch(Parent, batchIndex))
                {
                    this.Cells.RemoveAt(i);
                }
            }

            // Always reports success, even when no cell matched.
            return true;
        }

        /// <summary>
        /// The deletion of link handling
        /// </summary>
        /// <param name="link">the link to be deleted</param>
        /// <returns>delete success state</returns>
        public override bool DeleteLink(int link)
        {
            // Backwards for the same reason as batch deletion: removing at i leaves the indices
            // below i unchanged.
            for (var i = this.Cells.Count - 1; i >= 0; i--)
            {
                // The check is delegated to the link, so a cell is removed when its link is the
                // deleted link or depends on it.
                if (this.Parent.ParentReport.GetLink(this.Cells[i].Link).UsesLink(this.Parent, link))
                {
                    this.Cells.RemoveAt(i);
                }
            }

            return true;
        }

        /// <inheritdoc/>
        public override void Draw(IPDFRenderContext gr)
        {
            base.Draw(gr);
            // Grid area is normalised first so later arithmetic can assume a positive width and
            // height.
            var grid = GetNormalizedRectangle(Rectangle);
            // A null title is not equal to "" and so still gets a title band; only an exact empty
            // string skips it.
            if (Title != "")
            {
                // The title takes a fixed 5-unit band at the top and the data grid is shifted down
                // by the same amount.
                var titleRect = new RectangleF(grid.Left, grid.Top, grid.Width, 5f);
                grid.Y += 5f;
                // Clamped at zero so a box shorter than the title band gives an empty grid, which
                // the size check below then skips.
                grid.Height = Math.Max(0, grid.Height - 5f);

                gr.DrawRectangle(titleRect.ToOxyRect(), DrawCellFill ? CellFillColor.OxyColor : OxyColors.Transparent, DrawCellLine ? CellLineColor.OxyColor : OxyColors.Transparent, 0.1);
                // The outline is drawn in a fixed grey regardless of DrawCellLine or
                // CellLineColor.
                var outlinePen = new OxyPen(OxyColor.FromRgb(200, 200, 200), 0.1);
                gr.DrawLine(titleRect.Left, titleRect.Top, titleRect.Right, titleRect.Top, outlinePen);
                gr.DrawLine(titleRect.Left, titleRect.Top, titleRect.Left, titleRect.Bottom, outlinePen);
                gr.DrawLine(titleRect.Right, titleRect.Top, titleRect.Right, titleRect.Bottom, outlinePen);
                gr.DrawLine(titleRect.Left, titleRect.Bottom, titleRect.Right, titleRect.Bottom, outlinePen);
                OxySize textSize = gr.MeasureText(this.Title, null, FontSize, FontWeights.Bold);
                // Vertically centred in the band; the leading space keeps the text off the left
                // border.
                gr.DrawClippedText(titleRect.ToOxyRect(), new ScreenPoint(titleRect.X, titleRect.Y + (titleRect.Height / 2) - (textSize.Height / 2)), " " + this.Title, FontColor.OxyColor, null, FontSize, FontWeights.Bold);
            }

            // Nothing is drawn for a zero-size area, which also covers the case where the title
            // consumed all the height.
            if (grid.Width > 0 && grid.Height > 0)
            {
                var table = new TablePainter();
                table.X = grid.X;
                table.Y = grid.Y;
                table.Width = grid.Width;
                table.Height = grid.Height;
                table.Rows = Rows;
                // Each data column becomes a label/value pair, plus one spacer between pairs when
                // gaps are on. Example: 3 columns with gaps give 3*2 + 2 = 8 table columns;
                // without gaps, 6.
                table.Columns = (Columns * 2) + (GapBetweenColumns ? Columns - 1 : 0);
                // Stride from one pair to the next: label, value, and optionally the spacer.
                int colIncrement = this.GapBetweenColumns ? 3 : 2;

                table.RowHeights.Clear();
                for (var r = 0; r < table.Rows; r++)
                {
                    // Rows share the height equally; rows hidden by HideEmptyRows still count
                    // here, so hidden rows leave empty space at the bottom.
                    table.RowHeights[r] = new Row(true, 1 / (float)table.Rows);
                }

                table.ColumnWidths.Clear();
                // HeaderRatio is the share of width for all label cells together. Example: ratio
                // 0.4 with 2 columns gives each label 0.2 and each value 0.3.
                var remainder = (1 - HeaderRatio);
                for (var c = 0; c < Columns; c++)
                {
                    // HeaderRatio and Columns are used as given; Columns of zero skips this loop
                    // entirely.
                    table.ColumnWidths[c * colIncrement] = new Column(true, HeaderRatio / Columns);
                    table.ColumnWidths[(c * colIncrement) + 1] = new Column(true, remainder / Columns);
                    if (c != Columns - 1 && GapBetweenColumns)
                    {
                        // The spacer is not the last column, so no trailing gap is added after the
                        // final pair.
                        table.ColumnWidths[(c * colIncrement) + 2] = new Column(false, 1f);
                    }
                }

                table.Cells.Clear();
                // pos is the output row; it only advances for rows actually drawn, so hidden rows
                // close up.
                var pos = 0;
                for (var r = 0; r < this.Rows; r++)
                {
                    // Check if the row has values
                    var contents = false;
                    for (var c = 0; c < Columns; c++)
                    {
                        // At most one cell is taken per row/column; if duplicates exist, Find
                        // returns the first.
                        var cell = this.Cells.Find(a => a.Row == r && a.Column == c);
                        if (cell != null)
                        {
                            var link = this.Parent.ParentReport.GetLink(cell.Link);
                            // Value is requested with units here, so a value that is empty apart
                            // from its unit still makes the row count as filled.
                            if (link.GetValue(this.Parent, true) != string.Empty)
                            {
                                contents = true;
                            }
                        }
                    }

                    if (contents || !HideEmptyRows)
                    {
                        for (var c = 0; c < this.Columns; c++)
                        {
                            var cell = this.Cells.Find(a => a.Row == r && a.Column == c);
                            if (cell != null)
                            {
                                var link = this.Parent.ParentReport.GetLink(cell.Link);
                                // Text links render as a bold label only, with no value cell
                                // beside it.
                                if (link is TextLink)
                                {
                                    table.Cells[new CellLocation(pos, c * colIncrement)] = new CellDetails(this.Parent.ParentReport.GetLink(cell.Link).GetName(this.Parent), StringAlignment.Near, StringAlignment.Center, 2, 2, cell.Link, Borders.All, this.DrawCellFill, this.CellFillColor, null, false, new FontInfo() { FontSize = this.FontSize, FontStyle = FontStyle.Bold });
                                }
                                else
                                {
                                    table.Cells[new CellLocation(pos, c * colIncrement)] = new CellDetails(this.Parent.ParentReport.GetLink(cell.Link).GetName(this.Parent), StringAlignment.Near, StringAlignment.Center, 1, 1, cell.Link, Borders.All, this.DrawCellFill, this.CellFillColor, null, false, new FontInfo() { FontSize = this.FontSize });
                                    var val = this.Parent.ParentReport.GetLink(cell.Link).GetValue(this.Parent);
                                    // The value column uses cell.Column rather than c; both are
                                    // equal because the cell was found by that column.
                                    table.Cells[new CellLocation(pos, (cell.Column * colIncrement) + 1)] = new CellDetails(val, StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.All, this.DrawCellFill, this.CellFillColor, null, false, new FontInfo() { FontSize = this.FontSize });
                                }
                            }
                        }

                        pos++;
                    }
                }

                table.Draw(gr);
            }
        }

        /// <summary>
        /// Get the max row by link index
        /// </summary>
        /// <param name="maxRow">The dictionary to be filled with link index key and max row value</param>
        public override void GetEndRow(Dictionary<int, int> maxRow)
        {
            // Get the row value
            var rowLookup = new Dictionary<int, int>(maxRow);
            foreach (var cell in this.Cells)
            {
                var link = this.Parent.ParentReport.GetLink(cell.Link);
                link.GetMaxRow(this.Parent, rowLookup);
            }

            // Update the main returning
            foreach (var item in rowLookup)
            {
                maxRow[item.Key] = item.Value;
            }
        }

        /// <inheritdoc/>
        public override SizeF GetInitialiseSize()
        {
            var size = base.GetInitialiseSize();
            // Default size is 150 wide and 5 per row, with at least 5 for a grid that has no rows.
            size.Width = 150;
            size.Height = Math.Max(5, 5 * Rows);
            return size;
        }

        /// <summary>
        /// Find whether this report item uses a given link
        /// </summary>
        /// <param name="link">the link to search for</param>
        /// <returns>uses link state</returns>
        public override bool UsesLink(int link)
        {
            // Returns on the first cell whose link depends on the given link, directly or
            // indirectly.
            for (var i = this.Cells.Count - 1; i >= 0; i--)
            {
                if (this.Parent.ParentReport.GetLink(this.Cells[i].Link).UsesLink(this.Parent, link))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find whether this report item uses a given field name contained within a link
        /// </summary>
        /// <param name="fieldName">the field to search for</param>
        /// <returns>uses field name state</returns>
        public override bool UsesFieldName(string fieldName)
        {
            for (var i = this.Cells.Count - 1; i >= 0; i--)
            {
                // True when any cell's link refers to the field name; false for an empty grid.
                if (Parent.ParentReport.GetLink(this.Cells[i].Link).UsesFieldName(Parent, fieldName))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
