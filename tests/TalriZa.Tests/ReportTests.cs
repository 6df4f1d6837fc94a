using System;
using System.IO;
using System.Linq;
using OxyPlot;
using PdfSharp.Pdf;
using TalriZa.Model;
using Xunit;

namespace TalriZa.Tests
{
    public class ReportTests
    {
        private static string DrawToPdfText(Batch batch)
        {
            var document = new PdfDocument();
            foreach (var report in batch.NewReport(new BatchReportConfig { ReportOutputs = ReportOutputs.Summary | ReportOutputs.Readings, UnitTypes = new TalriZa.Services.UnitService().UnitViaReportId, IndividualColumns = Enumerable.Repeat(true, batch.ColumnCount).ToArray() }))
            {
                report.GenerateReport();
                for (var i = 0; i < report.PageCount; i++)
                {
                    var page = document.AddPage();
                    var rc = new PdfRenderContextEx(OxyColors.Transparent, page);
                    rc.SetViewport(0, 0, page.Width.Point, page.Height.Point, page.Width.Point * 25.4 / 72, page.Height.Point * 25.4 / 72, true);
                    report.DrawPage(i, rc);
                }
            }
            var stream = new MemoryStream();
            document.Save(stream, false);
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(stream.ToArray()))
            {
                Assert.True(pdf.NumberOfPages > 0);
                return string.Join(" ", pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
            }
        }

        [Theory]
        [InlineData(typeof(DryFilmThicknessBatch))]
        [InlineData(typeof(SurfaceProfileBatch))]
        [InlineData(typeof(MaterialThicknessBatch))]
        [InlineData(typeof(MaterialVelocityBatch))]
        [InlineData(typeof(AdhesionBatch))]
        [InlineData(typeof(SurfaceCleanlinessBatch))]
        [InlineData(typeof(AppearanceBatch))]
        [InlineData(typeof(DuplexBatch))]
        [InlineData(typeof(ConcreteMoistureBatch))]
        [InlineData(typeof(ClimateBatch))]
        public void EachBatchFamilyReportsToAPdfNamingTheBatch(Type batchType)
        {
            var project = new Project("/tmp/projects", "Bridge");
            var batch = (Batch)Activator.CreateInstance(batchType, project, "/tmp/projects/Bridge/Deck4.db", new SystemUnits());
            batch.AddReading(DateTime.Now, Enumerable.Repeat(100.0, batch.ColumnCount).ToArray(), BatchReadingFlags.IncludeInStats);

            Assert.Contains("Deck4", DrawToPdfText(batch));
        }
    }
}
