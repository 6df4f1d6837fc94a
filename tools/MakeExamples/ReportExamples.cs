using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.Tools
{
    /// <summary>
    /// The example report designs (ReportExamples.zip, unpacked under the app's Designs folder),
    /// built with the app's report classes and written by its own report writer.
    /// </summary>
    public static class ReportExamples
    {
        public const string InspectionDesign = "Inspection";
        public const string InspectorField = "Inspector";
        public const string TemperatureField = "Temperature";

        /// <summary>
        /// Writes Inspection.erd into designsFolder: one A4 page with a title, an inspector
        /// (text) and a temperature (number) field, and a summary of one dry film thickness batch
        /// (its name, reading count and mean). Needs the app started (the report service).
        /// </summary>
        public static void Make(string designsFolder)
        {
            var report = new CustomReport { Description = "Inspector, temperature and one dry film thickness batch" };
            var batch = report.GetNextBatchId();
            report.Batches.Add(batch, new ReportBatchInfo { Position = 0, Description = "Dry film thickness", MobileBatchTypeName = "DryFilmThicknessBatch" });

            var page = new ReportPage(report);
            new ReportItemText(page) { Rectangle = new RectangleF(20, 15, 170, 10), Text = "Coating inspection", FontSize = 16 };
            new ReportItemText(page) { Rectangle = new RectangleF(20, 35, 40, 8), Text = "Inspector" };
            new ReportItemTextBox(page) { Rectangle = new RectangleF(60, 35, 80, 8), FieldName = InspectorField };
            new ReportItemText(page) { Rectangle = new RectangleF(20, 47, 40, 8), Text = "Temperature (°C)" };
            new ReportItemTextBox(page) { Rectangle = new RectangleF(60, 47, 30, 8), FieldName = TemperatureField, Format = TextBoxFormats.Number, DecimalPoints = 1 };

            var summary = new ReportItemStatisticGrid(page) { Rectangle = new RectangleF(20, 65, 120, 20), Title = "Summary", Rows = 3, Columns = 1, HeaderRatio = 0.5f, FontSize = 8, DrawCellLine = true };
            summary.Cells.Add(new StatisticGridCell(0, 0, report.AddLink(new DetailLink(batch, DetailRows.BatchName))));
            summary.Cells.Add(new StatisticGridCell(1, 0, report.AddLink(new StatisticLink(batch, 0, StatisticsRows.Count))));
            summary.Cells.Add(new StatisticGridCell(2, 0, report.AddLink(new StatisticLink(batch, 0, StatisticsRows.Mean))));

            // A design is a saved report whose batch slot holds no batch: the writer then leaves
            // out the batch and project entries and keeps only "design" and "info".
            // Waited for off the caller's thread, whose context the writer would otherwise wait for.
            Directory.CreateDirectory(designsFolder);
            var reportService = FreshIOC.Container.Resolve<IReportService>();
            Task.Run(() => reportService.SaveCustomReport(report, Path.Combine(designsFolder, InspectionDesign + ".erd"))).GetAwaiter().GetResult();
        }
    }
}
