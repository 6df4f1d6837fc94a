/*
 * Checks that a saved batch of each of ten batch types yields a PDF report containing the batch's
 * name. Each case makes the batch through the model service, adds one reading and syncs it. It
 * then re-indexes the Data folder, because the report service finds the batch's pages through the
 * index. Finally it asks for a report of the batch's relative path and reads the PDF back with
 * PdfPig.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The standard PDF report of a saved batch, as the batches page makes it: the report service
    /// asks the index for the batch's pages.
    /// </summary>
    public class ReportTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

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
        public Task EachBatchFamilyReportsToAPdfNamingTheBatch(Type batchType) => MainThread.Run(async () =>
        {
            var models = Service<IModelService>();
            var project = models.GetProject("Reported");
            // For example, DryFilmThicknessBatch gives "DryFilmThickness run", the text the PDF
            // must later contain.
            var name = batchType.Name.Replace("Batch", "") + " run";
            // The batch type arrives at run time, so reflection picks the GetBatch overload with
            // one generic parameter and the (Project, string, Flags) signature, then closes it
            // over batchType.
            var batch = (Batch)typeof(IModelService).GetMethod(nameof(IModelService.GetBatch), 1, new[] { typeof(Project), typeof(string), typeof(BatchSync.Flags) })
                .MakeGenericMethod(batchType).Invoke(models, new object[] { project, name, BatchSync.Flags.All });
            // Sizing the row by ColumnCount fits every family, whatever its number of columns.
            batch.AddReading(DateTime.Now, Enumerable.Repeat(100.0, batch.ColumnCount).ToArray(), BatchReadingFlags.IncludeInStats);
            models.SyncBatch(batch);
            Service<IIndexingService>().UpdateFolder("Data", true);
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

            // The path is relative to the indexed root: Data/Reported/<batch file name>.
            await Service<IReportService>().GenerateReport(new[] { Path.Combine("Data", "Reported", Path.GetFileName(batch.SqliteFilePath)) }, pdf);

            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                Assert.True(document.NumberOfPages > 0);
                // Joining words with spaces lets a two-word name like "DryFilmThickness run" match
                // across PdfPig's word split.
                Assert.Contains(name, string.Join(" ", document.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text)));
            }
        });
    }
}
