// Replacement for the FlexCel (TMS) Excel API, written from its callers in TalriZa; files are written with NPOI.
using System;
using System.Collections.Generic;
using FlexCel.Render;

namespace FlexCel.Core
{
    /// <summary>
    /// A workbook kept in memory: sheets of cells (value and format index), a shared format table, merged
    /// ranges, column widths, row heights and images. Rows and columns are 1-based. A subclass writes it out.
    /// </summary>
    public abstract class ExcelFile
    {
        internal const int MaxRow = 1048576;
        internal const int MaxCol = 16384;

        readonly List<TFlxFormat> _formats = new List<TFlxFormat>();
        readonly Dictionary<string, int> _formatIndex = new Dictionary<string, int>();
        readonly List<SheetData> _sheets = new List<SheetData>();
        int _activeSheet;

        internal IList<TFlxFormat> Formats
        {
            get
            {
                return _formats;
            }
        }

        internal IList<SheetData> Sheets
        {
            get
            {
                return _sheets;
            }
        }

        /// <summary>Starts an empty workbook with sheetCount sheets named Sheet1, Sheet2 and so on; the first is active.</summary>
        public void NewFile(int sheetCount)
        {
            if (sheetCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(sheetCount), "A workbook needs at least one sheet.");
            }
            _formats.Clear();
            _formatIndex.Clear();
            _sheets.Clear();
            AddFormat(new TFlxFormat());
            for (int i = 0; i < sheetCount; i++)
            {
                AddSheet();
            }
            _activeSheet = 1;
        }

        public abstract void Save(string fileName);

        public int SheetCount
        {
            get
            {
                return _sheets.Count;
            }
        }

        /// <summary>Appends an empty sheet after the last one; the active sheet does not change.</summary>
        public void AddSheet()
        {
            if (_formats.Count == 0)
            {
                throw new InvalidOperationException("No workbook is open: call NewFile first.");
            }
            int n = _sheets.Count + 1;
            while (GetSheetIndex("Sheet" + n, false) != -1)
            {
                n++;
            }
            _sheets.Add(new SheetData("Sheet" + n));
        }

        /// <summary>The 1-based index of the sheet that the cell, size, merge and image members work on.</summary>
        public int ActiveSheet
        {
            get
            {
                return _activeSheet;
            }

            set
            {
                if (value < 1 || value > _sheets.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Sheet " + value + " does not exist; the workbook has " + _sheets.Count + ".");
                }
                _activeSheet = value;
            }
        }

        /// <summary>
        /// The name of the active sheet. Characters Excel forbids in sheet names (: \ / ? * [ ]) become '_';
        /// names must be 1 to 31 characters and differ from the other sheets' names, ignoring case.
        /// </summary>
        public string SheetName
        {
            get
            {
                return Sheet.Name;
            }

            set
            {
                string name = CleanSheetName(value);
                if (name.Length == 0 || name.Length > 31)
                {
                    throw new ArgumentException("A sheet name must have 1 to 31 characters: \"" + value + "\".", nameof(value));
                }
                int existing = GetSheetIndex(name, false);
                if (existing != -1 && existing != _activeSheet)
                {
                    throw new ArgumentException("Another sheet is already named \"" + name + "\".", nameof(value));
                }
                Sheet.Name = name;
            }
        }

        /// <summary>The 1-based index of the sheet with that name, ignoring case; -1 or an exception when there is none.</summary>
        public int GetSheetIndex(string sheetName, bool throwIfNotFound)
        {
            string name = CleanSheetName(sheetName);
            for (int i = 0; i < _sheets.Count; i++)
            {
                if (string.Equals(_sheets[i].Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return i + 1;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("There is no sheet named \"" + sheetName + "\".", nameof(sheetName));
            }
            return -1;
        }

        /// <summary>A new copy of the workbook's default format (format 0).</summary>
        public TFlxFormat GetDefaultFormat
        {
            get
            {
                return Format(0).Clone();
            }
        }

        /// <summary>Adds a copy of the format to the table, or finds an equal one there, and returns its index.</summary>
        public int AddFormat(TFlxFormat format)
        {
            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }
            string key = format.Key();
            int index;
            if (!_formatIndex.TryGetValue(key, out index))
            {
                index = _formats.Count;
                _formats.Add(format.Clone());
                _formatIndex.Add(key, index);
            }
            return index;
        }

        /// <summary>Sets the width of a column, in 1/256 of the width of a character.</summary>
        public void SetColWidth(int col, int width)
        {
            CheckCell(1, col);
            Sheet.ColWidths[col] = Math.Max(0, Math.Min(width, 255 * 256));
        }

        /// <summary>Sets the height of a row, in 1/20 of a point.</summary>
        public void SetRowHeight(int row, int height)
        {
            CheckCell(row, 1);
            Sheet.RowHeights[row] = Math.Max(0, Math.Min(height, 409 * 20));
        }

        /// <summary>Sets the value of a cell and keeps its format. Null empties the cell.</summary>
        public void SetCellValue(int row, int col, object value)
        {
            CheckCell(row, col);
            Cell(row, col).Value = value;
        }

        /// <summary>Sets the value of a cell and gives it the format at index xf of the format table.</summary>
        public void SetCellValue(int row, int col, object value, int xf)
        {
            CheckCell(row, col);
            Format(xf);
            CellData cell = Cell(row, col);
            cell.Value = value;
            cell.Xf = xf;
        }

        /// <summary>
        /// On each cell of the range, copies the members of format that apply selects onto the cell's own
        /// format and keeps the others, so that several calls can layer fills, borders and alignment.
        /// </summary>
        public void SetCellFormat(int row1, int col1, int row2, int col2, TFlxFormat format, TFlxApplyFormat apply)
        {
            if (format == null || apply == null)
            {
                throw new ArgumentNullException(format == null ? nameof(format) : nameof(apply));
            }
            CheckRange(row1, col1, row2, col2);
            Dictionary<int, int> merged = new Dictionary<int, int>();
            for (int r = row1; r <= row2; r++)
            {
                for (int c = col1; c <= col2; c++)
                {
                    CellData cell = Cell(r, c);
                    int xf;
                    if (!merged.TryGetValue(cell.Xf, out xf))
                    {
                        xf = AddFormat(apply.Merge(Format(cell.Xf), format));
                        merged.Add(cell.Xf, xf);
                    }
                    cell.Xf = xf;
                }
            }
        }

        /// <summary>Merges the range into one cell. A range that overlaps merged ranges is joined with them.</summary>
        public void MergeCells(int row1, int col1, int row2, int col2)
        {
            CheckRange(row1, col1, row2, col2);
            MergedRange range = new MergedRange(row1, col1, row2, col2);
            List<MergedRange> merges = Sheet.Merges;
            bool grown = true;
            while (grown)
            {
                grown = false;
                for (int i = merges.Count - 1; i >= 0; i--)
                {
                    if (merges[i].Overlaps(range))
                    {
                        range = range.Union(merges[i]);
                        merges.RemoveAt(i);
                        grown = true;
                    }
                }
            }
            if (range.Row1 != range.Row2 || range.Col1 != range.Col2)
            {
                merges.Add(range);
            }
        }

        /// <summary>Places an image (PNG, JPEG or GIF file data) on the active sheet at the properties' anchor.</summary>
        public void AddImage(byte[] data, TImageProperties properties)
        {
            if (data == null || properties == null || properties.Anchor == null)
            {
                throw new ArgumentNullException(data == null ? nameof(data) : nameof(properties));
            }
            TClientAnchor a = properties.Anchor;
            CheckRange(a.Row1, a.Col1, a.Row2, a.Col2);
            Sheet.Images.Add(new ImageData(data, properties));
        }

        internal double ColPixels(int col)
        {
            int width;
            return PixelMetrics.ColWidthToPixels(Sheet.ColWidths.TryGetValue(col, out width) ? width : PixelMetrics.DefaultColWidth);
        }

        internal double RowPixels(int row)
        {
            int height;
            return PixelMetrics.RowHeightToPixels(Sheet.RowHeights.TryGetValue(row, out height) ? height : PixelMetrics.DefaultRowHeight);
        }

        SheetData Sheet
        {
            get
            {
                if (_sheets.Count == 0)
                {
                    throw new InvalidOperationException("No workbook is open: call NewFile first.");
                }
                return _sheets[_activeSheet - 1];
            }
        }

        TFlxFormat Format(int xf)
        {
            if (_formats.Count == 0)
            {
                throw new InvalidOperationException("No workbook is open: call NewFile first.");
            }
            if (xf < 0 || xf >= _formats.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(xf), "Format " + xf + " does not exist; the workbook has " + _formats.Count + ".");
            }
            return _formats[xf];
        }

        CellData Cell(int row, int col)
        {
            CellData cell;
            if (!Sheet.Cells.TryGetValue((row, col), out cell))
            {
                cell = new CellData();
                Sheet.Cells.Add((row, col), cell);
            }
            return cell;
        }

        static void CheckCell(int row, int col)
        {
            if (row < 1 || row > MaxRow)
            {
                throw new ArgumentOutOfRangeException(nameof(row), "Row " + row + " is outside 1.." + MaxRow + ".");
            }
            if (col < 1 || col > MaxCol)
            {
                throw new ArgumentOutOfRangeException(nameof(col), "Column " + col + " is outside 1.." + MaxCol + ".");
            }
        }

        static void CheckRange(int row1, int col1, int row2, int col2)
        {
            CheckCell(row1, col1);
            CheckCell(row2, col2);
            if (row2 < row1 || col2 < col1)
            {
                throw new ArgumentException("The range " + row1 + "," + col1 + " to " + row2 + "," + col2 + " ends before it starts.");
            }
        }

        static string CleanSheetName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (":\\/?*[]".IndexOf(chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }
    }

    internal sealed class SheetData
    {
        internal SheetData(string name)
        {
            Name = name;
        }

        internal string Name;
        internal readonly Dictionary<(int Row, int Col), CellData> Cells = new Dictionary<(int Row, int Col), CellData>();
        internal readonly Dictionary<int, int> ColWidths = new Dictionary<int, int>();
        internal readonly Dictionary<int, int> RowHeights = new Dictionary<int, int>();
        internal readonly List<MergedRange> Merges = new List<MergedRange>();
        internal readonly List<ImageData> Images = new List<ImageData>();
    }

    internal sealed class CellData
    {
        internal object Value;
        internal int Xf;
    }

    internal sealed class ImageData
    {
        internal ImageData(byte[] data, TImageProperties properties)
        {
            Data = data;
            Properties = properties;
        }

        internal readonly byte[] Data;
        internal readonly TImageProperties Properties;
    }

    internal readonly struct MergedRange
    {
        internal MergedRange(int row1, int col1, int row2, int col2)
        {
            Row1 = row1;
            Col1 = col1;
            Row2 = row2;
            Col2 = col2;
        }

        internal readonly int Row1;
        internal readonly int Col1;
        internal readonly int Row2;
        internal readonly int Col2;

        internal bool Overlaps(MergedRange other)
        {
            return Row1 <= other.Row2 && other.Row1 <= Row2 && Col1 <= other.Col2 && other.Col1 <= Col2;
        }

        internal MergedRange Union(MergedRange other)
        {
            return new MergedRange(Math.Min(Row1, other.Row1), Math.Min(Col1, other.Col1), Math.Max(Row2, other.Row2), Math.Max(Col2, other.Col2));
        }
    }
}
