// Replacement for the FlexCel (TMS) Excel API, written from its callers in TalriZa; files are written with NPOI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FlexCel.Core;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace FlexCel.Adapters
{
    /// <summary>Turns an ExcelFile's sheets, formats, merges, sizes and images into an NPOI .xlsx workbook.</summary>
    internal static class XlsxWriter
    {
        const int EmuPerPixel = 9525;

        internal static void Write(ExcelFile file, Stream output)
        {
            using (XSSFWorkbook workbook = new XSSFWorkbook())
            {
                Dictionary<int, ICellStyle> styles = new Dictionary<int, ICellStyle>();
                int active = file.ActiveSheet;
                for (int s = 0; s < file.Sheets.Count; s++)
                {
                    SheetData data = file.Sheets[s];
                    ISheet sheet = workbook.CreateSheet(data.Name);
                    foreach (KeyValuePair<int, int> width in data.ColWidths)
                    {
                        sheet.SetColumnWidth(width.Key - 1, width.Value);
                    }
                    foreach (KeyValuePair<int, int> height in data.RowHeights)
                    {
                        Row(sheet, height.Key).Height = (short)height.Value;
                    }
                    foreach (KeyValuePair<(int Row, int Col), CellData> pair in data.Cells)
                    {
                        ICell cell = Row(sheet, pair.Key.Row).CreateCell(pair.Key.Col - 1);
                        WriteValue(cell, pair.Value.Value);
                        if (pair.Value.Xf != 0)
                        {
                            cell.CellStyle = Style(workbook, file.Formats, styles, pair.Value.Xf);
                        }
                    }
                    foreach (MergedRange range in data.Merges)
                    {
                        sheet.AddMergedRegion(new CellRangeAddress(range.Row1 - 1, range.Row2 - 1, range.Col1 - 1, range.Col2 - 1));
                    }
                    if (data.Images.Count > 0)
                    {
                        // Anchors are kept relative to cells; the pixel sizes of this sheet turn them into EMUs.
                        file.ActiveSheet = s + 1;
                        IDrawing drawing = sheet.CreateDrawingPatriarch();
                        foreach (ImageData image in data.Images)
                        {
                            AddImage(workbook, drawing, file, image);
                        }
                    }
                    sheet.IsSelected = s + 1 == active;
                }
                file.ActiveSheet = active;
                workbook.SetActiveSheet(active - 1);
                workbook.Write(output, true);
            }
        }

        static IRow Row(ISheet sheet, int row)
        {
            return sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
        }

        static void WriteValue(ICell cell, object value)
        {
            switch (value)
            {
                case null:
                    break;
                case string text:
                    cell.SetCellValue(text);
                    break;
                case bool flag:
                    cell.SetCellValue(flag);
                    break;
                case DateTime date:
                    cell.SetCellValue(date.ToOADate());
                    break;
                case double number when double.IsNaN(number) || double.IsInfinity(number):
                    cell.SetCellValue(number.ToString(CultureInfo.InvariantCulture));
                    break;
                case float number when float.IsNaN(number) || float.IsInfinity(number):
                    cell.SetCellValue(number.ToString(CultureInfo.InvariantCulture));
                    break;
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                case ulong _:
                case float _:
                case double _:
                case decimal _:
                    cell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                default:
                    cell.SetCellValue(Convert.ToString(value, CultureInfo.CurrentCulture));
                    break;
            }
        }

        static ICellStyle Style(XSSFWorkbook workbook, IList<TFlxFormat> formats, Dictionary<int, ICellStyle> styles, int xf)
        {
            ICellStyle cached;
            if (styles.TryGetValue(xf, out cached))
            {
                return cached;
            }
            TFlxFormat format = formats[xf];
            XSSFCellStyle style = (XSSFCellStyle)workbook.CreateCellStyle();
            if (format.FillPattern.Pattern == TFlxPatternStyle.Solid)
            {
                style.FillPattern = FillPattern.SolidForeground;
                if (!format.FillPattern.FgColor.IsEmpty)
                {
                    style.SetFillForegroundColor(new XSSFColor(new byte[] { format.FillPattern.FgColor.R, format.FillPattern.FgColor.G, format.FillPattern.FgColor.B }));
                }
            }
            style.BorderLeft = Border(format.Borders.Left.Style);
            style.BorderRight = Border(format.Borders.Right.Style);
            style.BorderTop = Border(format.Borders.Top.Style);
            style.BorderBottom = Border(format.Borders.Bottom.Style);
            style.WrapText = format.WrapText;
            style.Alignment = format.HAlignment == THFlxAlignment.left ? HorizontalAlignment.Left
                : format.HAlignment == THFlxAlignment.right ? HorizontalAlignment.Right : HorizontalAlignment.General;
            style.VerticalAlignment = format.VAlignment == TVFlxAlignment.top ? VerticalAlignment.Top : VerticalAlignment.Bottom;
            if (!string.IsNullOrEmpty(format.Format) && !string.Equals(format.Format, "General", StringComparison.OrdinalIgnoreCase))
            {
                style.DataFormat = workbook.CreateDataFormat().GetFormat(format.Format);
            }
            styles.Add(xf, style);
            return style;
        }

        static BorderStyle Border(TFlxBorderStyle style)
        {
            return style == TFlxBorderStyle.Medium ? BorderStyle.Medium : BorderStyle.None;
        }

        static void AddImage(XSSFWorkbook workbook, IDrawing drawing, ExcelFile file, ImageData image)
        {
            TClientAnchor a = image.Properties.Anchor;
            XSSFClientAnchor anchor = new XSSFClientAnchor(
                Emu(a.Dx1, 1024, file.ColPixels(a.Col1)), Emu(a.Dy1, 256, file.RowPixels(a.Row1)),
                Emu(a.Dx2, 1024, file.ColPixels(a.Col2)), Emu(a.Dy2, 256, file.RowPixels(a.Row2)),
                a.Col1 - 1, a.Row1 - 1, a.Col2 - 1, a.Row2 - 1);
            anchor.AnchorType = AnchorType.MoveAndResize;
            int index = workbook.AddPicture(image.Data, PictureKind(image.Data));
            XSSFPicture picture = (XSSFPicture)drawing.CreatePicture(anchor, index);
            if (!string.IsNullOrEmpty(image.Properties.FileName))
            {
                picture.GetCTPicture().nvPicPr.cNvPr.name = image.Properties.FileName;
            }
        }

        static int Emu(int offset, int parts, double cellPixels)
        {
            return (int)Math.Round(offset * cellPixels / parts * EmuPerPixel);
        }

        static PictureType PictureKind(byte[] data)
        {
            if (data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                return PictureType.PNG;
            }
            if (data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF)
            {
                return PictureType.JPEG;
            }
            if (data.Length >= 4 && data[0] == (byte)'G' && data[1] == (byte)'I' && data[2] == (byte)'F' && data[3] == (byte)'8')
            {
                return PictureType.GIF;
            }
            // Image data that is not PNG, JPEG or GIF fails only here, when the workbook is
            // written, because ExcelFile.AddImage in this stub does not look at the bytes; FlexCel
            // also accepts other image types, such as EMF and WMF.
            throw new ArgumentException("Only PNG, JPEG and GIF images can be added.");
        }
    }
}
