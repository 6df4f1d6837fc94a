using System;

namespace TalriZa.Model
{
    /// <summary>
    /// a report item for the result of measurements.
    /// 
    /// a line looks like this:
    /// 
    /// | colspan=columnSpan + 2 | Title |
    /// |       20%              |  80%  |
    /// |header(rowSpan=2)|value |value  |
    /// |header(rowSpan=2)|value |value  |
    /// 
    /// </summary>
    public class ReportItemResultTable : ReportItemTable
    {
        private StringAlignment _valueAlignment = StringAlignment.Near;
        public ReportItemResultTable()
        {
        }
        public ReportItemResultTable(ReportPage parent)
            : base(parent)
        {
        }
        /// <summary>
        /// assume Initialise for 4 columns has been called
        /// </summary>
        /// <example>
        /// AddRow("Left/Right","Actual", 95)
        /// .
        /// AddRow(null, "Left", 97)
        /// AddRow(null, "Right", 97)
        /// AddRow("Front/Rear","Actual",100)
        /// .
        /// AddRow(null, "Front", 101)
        /// AddRow(null, "Rear", 100)
        /// </example>
        /// <param name="header">A value to be shown in the leftmost cell</param>
        /// <param name="values">Value(s) to be shown across the cells for values; each value spans an equal share of the value columns.
        /// assumes that the header value will span all rows</param>
        public void AddRow(string header, params string[] values)
        {
            // Painter.Rows counts the title row too, so the first AddRow after Initialise writes
            // to row 1.
            int rowIndex = Painter.Rows;
            //increment previous row's rowspan
            CellDetails headerCell;
            // The cell at (1, 0) spans the narrow first column for every result row. Its RowSpan
            // grows by one per added row, so after three rows it spans rows 1 to 3.
            if (!Painter.Cells.TryGetValue(new CellLocation(1, 0), out headerCell))
            {
                // Added here, not in Initialise, so it exists only once at least one result row
                // has been added.
                Painter.Cells.Add(new CellLocation(1, 0), new CellDetails("") { RowSpan = rowIndex, Borders = Borders.Left | Borders.Right | Borders.Bottom | Borders.Top });
            }
            else
            {
                // This is a reference to the stored cell, so setting RowSpan changes the
                // dictionary entry directly.
                headerCell.RowSpan = rowIndex; //rowIndex is the number of rows processed + 1
            }
            Painter.RowHeights[rowIndex] = new Row(false, 3) { };
            // With a null header no label cell is added, so the previous row's label stays alone
            // in column 1.
            if (header != null)
            {
                Painter.Cells.Add(new CellLocation(rowIndex, 1), new CellDetails(header, lineAlignment: StringAlignment.Center));
            }
            // Integer division: with 4 value columns and 3 values each value gets span 1 and one
            // column stays empty. An empty values array throws DivideByZeroException.
            var columnSpan = (Painter.Columns - 2) / values.Length;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                {
                    // Cells start at column 2 + i * columnSpan and span columnSpan. With 4 columns and 2 values
                    // they sit at columns 2 and 4, each spanning 2.
                    Painter.Cells.Add(new CellLocation(rowIndex, 2 + i * columnSpan), new CellDetails(values[i], _valueAlignment, StringAlignment.Center, columnSpan: columnSpan));
                }
            }
            Painter.Rows++;
            // Each row is fixed at 3 units high, so the item height is rows × 3.
            Height = Painter.Rows * 3;
        }
        public void Initialise(int columns, float headerRatio, String title)
        {
            Painter.Columns = columns + 2;
            Painter.Rows = 1;
            Painter.ColumnWidths.Clear();
            Painter.RowHeights.Clear();
            Painter.ColumnWidths[0] = new Column(false, 3);
            Painter.ColumnWidths[1] = new Column(true, headerRatio);
            // Value columns share what is left after the header ratio; headerRatio 0.2 with 4
            // columns gives each 0.2.
            var cellRatio = (1f - headerRatio) / columns;
            int i;
            for (i = 0; i < columns; i++)
            {
                Painter.ColumnWidths[i + 2] = new Column(true, cellRatio);
            }
            Painter.RowHeights[0] = new Row(false, 3);
            Painter.Cells.Clear();
            // The title spans all columns, including the fixed first column, as one bold centred
            // cell.
            Painter.Cells.Add(new CellLocation(0, 0), new CellDetails(title, StringAlignment.Center, StringAlignment.Center, 1, columns + 2, font: new FontInfo() { FontStyle = FontStyle.Bold }));
            Height = Painter.Rows * 3;
        }
        /// <summary>
        /// Columns : first column is 3mm wide. second column is set by headerRatio.the rest of columns get divide the remainder.
        /// Rows[0] is bold, centered across all columns</summary>
        /// 
        /// <param name="columns"></param>
        /// <param name="headerRatio">ratio of total - [0..1]</param>
        /// <param name="valueAlignment"></param>
        /// <param name="titles">titles for each column</param>
        public void Initialise(int columns, float headerRatio, StringAlignment valueAlignment, params string[] titles)
        {
            // Stored for the value cells that AddRow creates later.
            _valueAlignment = valueAlignment;
            Painter.Columns = columns + 2;
            Painter.Rows = 1;
            Painter.ColumnWidths.Clear();
            Painter.RowHeights.Clear();
            Painter.ColumnWidths[0] = new Column(false, 3);
            Painter.ColumnWidths[1] = new Column(true, headerRatio);
            var cellRatio = (1 - headerRatio) / columns;
            for (int i = 0; i < columns; i++)
            {
                Painter.ColumnWidths[i + 2] = new Column(true, cellRatio);
            }
            Painter.RowHeights[0] = new Row(false, 3);
            Painter.Cells.Clear();
            for (int i = 0; i < titles.Length; i++)
            {
                // The first title covers columns 0 and 1 (span 2). Title i goes to column i + 1,
                // so each later title sits over value column i - 1.
                Painter.Cells.Add(new CellLocation(0, i == 0 ? i : i + 1), new CellDetails(titles[i], i == 0 ? StringAlignment.Near : StringAlignment.Center, StringAlignment.Center,
                    1, i == 0 ? 2 : 1, font: new FontInfo() { FontStyle = FontStyle.Bold }));
            }
            Height = Painter.Rows * 3;
        }
    }
}
