/*
 * Builds a two-reading dry film batch in memory and exports it with BatchExporter into a new
 * one-sheet FlexCel workbook. It then saves the workbook as .xlsx and reads it back with NPOI to
 * check the header text, the merged header cells, the number format and the date cells.
 */
using System;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    public class ExportTests
    {
        [Fact]
        public void BatchExportWorkbookReadsBack()
        {
            var project = new Project("/tmp/projects", "Bridge");
            var batch = new DryFilmThicknessBatch(project, "/tmp/projects/Bridge/Deck4.db", new SystemUnits());
            batch.AddReading(new DateTime(2026, 5, 1, 9, 0, 0), new[] { 123.4, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            batch.AddReading(new DateTime(2026, 5, 1, 9, 1, 0), new[] { 150.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);

            // With dates on, the exporter writes a date column. The checks read it from column 1.
            batch.HasDateTime = true;

            var xls = new FlexCel.XlsAdapter.XlsFile(true);
            xls.NewFile(1);
            new BatchExporter(xls, project, batch, 1, true, ExportType.AllData).Export();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            xls.Save(path);

            using (var workbook = new XSSFWorkbook(path))
            {
                var sheet = workbook.GetSheetAt(0);
                // The header row is found by its first cell holding the Number text, not by a
                // fixed index. Missing rows come back null and are skipped.
                var header = Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).First(r => r?.GetCell(0)?.StringCellValue == AppResources.Number);
                var first = sheet.GetRow(header.RowNum + 1);

                Assert.Equal("Thickness (µm)", header.GetCell(2).StringCellValue);
                // The thickness header covers columns 2 and 3 as one merged region.
                Assert.Contains(sheet.MergedRegions, m => m.FirstRow == header.RowNum && m.FirstColumn == 2 && m.LastColumn == 3);
                Assert.Equal(123.4, first.GetCell(2).NumericCellValue);
                // 123.4 is stored as a number with a one-decimal format, not as text.
                Assert.Equal("0.0", first.GetCell(2).CellStyle.GetDataFormatString());
                Assert.True(NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(first.GetCell(1)));
                Assert.Equal(new DateTime(2026, 5, 1, 9, 0, 0), first.GetCell(1).DateCellValue);
            }
            File.Delete(path);
        }
    }
}
