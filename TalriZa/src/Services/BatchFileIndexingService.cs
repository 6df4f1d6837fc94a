/*
 * Two indexing services take on the base indexer's work of describing, opening and exporting
 * indexed files. The batch service turns each indexed path into a project and batch through the
 * model service. It then fills in index details, opens the batch's viewer with fresh statistics,
 * draws the reports chosen in settings onto PDF pages, or writes the readings to a workbook sheet.
 * When the path is not a batch of a project, each of these adds nothing beyond the base details.
 * The PDF service works directly on the file under the index root.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using OxyPlot;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Indexes batch files: their labels and whether they hold photos, collects and map data;
    /// opens a batch in its type's viewer, adds its standard report to a PDF and its readings to a
    /// workbook.
    /// </summary>
    public class BatchFileIndexingService : BaseFileIndexingService<BatchIndexed>
    {
        private readonly IUnitService _unitService;

        public BatchFileIndexingService(IConnectivity connectivity, IApplicationInfoService applicationInfoService, IIndexingService indexingService,
            IModelService modelService, ISettingsService settingsService, IImageSourceRaw imageSourceRaw, IUnitService unitService) : base(indexingService)
        {
            ModelService = modelService;
            SettingsService = settingsService;
            _unitService = unitService;
        }

        protected IModelService ModelService { get; }

        protected ISettingsService SettingsService { get; }

        /// <summary>
        /// The batch at the indexed path, or null when the path is not a batch of a project.
        /// </summary>
        protected Batch GetBatch(string indexedRelativePath, out Project project)
        {
            // When no project owns the path, project stays null and the batch is never looked up.
            ModelService.GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(indexedRelativePath, out project, out var batchRelativePath);
            return project == null ? null : ModelService.GetBatch(project, batchRelativePath, BatchSync.Flags.All);
        }

        public override BaseIndexed GetDetails(string indexedRelativePath)
        {
            var indexed = (BatchIndexed)base.GetDetails(indexedRelativePath);
            var batch = GetBatch(indexedRelativePath, out var project);
            if (batch != null)
            {
                // Details stay as the base produced them when the path is not a batch. Either a
                // single collect or a multi collect counts as having collect data.
                indexed.HasCollect = batch.HasCollect || batch.HasMultiCollect;
                indexed.HasMapData = batch.HasMapData;
                indexed.HasPhotos = batch.PhotoCount > 0;
                // Labels go in key order, capped at Project.MaxProjectBatchLabels. Each one takes
                // the batch's value for that label's description, so every project label within
                // the cap gets a row.
                foreach (var label in project.GetBatchLabels().OrderBy(x => x.Key).Take(Project.MaxProjectBatchLabels))
                {
                    indexed.Labels.Add(new BatchIndexed.Label { Description = label.Value.Description, Value = batch.GetLabel(label.Value.Description) });
                }
            }
            return indexed;
        }

        public override async Task OpenViewer(IPageModelCoreMethods coreMethods, string indexedRelativePath)
        {
            // Loading the batch and updating its statistics both run on the thread pool. The
            // statistics are updated before the viewer is built from them.
            var batch = await Task.Run(() => GetBatch(indexedRelativePath, out _));
            if (batch == null)
                return;

            var statistics = batch.NewStatistics();
            await Task.Run(() => statistics.Update(true));
            // The GUI is chosen by the batch's runtime type. A null viewer ends the call with
            // nothing pushed.
            var viewer = ModelService.GetBatchGui(batch.GetType()).GetViewer(batch, statistics);
            if (viewer != null)
                await coreMethods.PushNewNavigationServiceModal(viewer);
        }

        /// <summary>
        /// Adds the parts of the standard report chosen in the report settings, one PDF page per
        /// report page (sizes in millimetres, drawn in millimetres).
        /// </summary>
        public override void AddPagesToDocument(string indexedRelativePath, PdfDocument document)
        {
            var batch = GetBatch(indexedRelativePath, out _);
            if (batch == null)
                return;

            // Each enabled report setting ORs in its flag, so with every setting off ReportOutputs
            // is None. Logo data is passed only for a custom logo and is null otherwise.
            var config = new BatchReportConfig
            {
                ReportOutputs = (SettingsService.StandardReportSummary ? ReportOutputs.Summary : ReportOutputs.None)
                    | (SettingsService.StandardReportReadings ? ReportOutputs.Readings : ReportOutputs.None)
                    | (SettingsService.StandardReportPhotos ? ReportOutputs.Photos : ReportOutputs.None)
                    | (SettingsService.StandardReportCollects ? ReportOutputs.Collects : ReportOutputs.None)
                    | (SettingsService.StandardReportMap ? ReportOutputs.Map : ReportOutputs.None),
                IndividualColumns = SettingsService.GetIndividualsChartColumnsEnabled(batch),
                LogoImageData = SettingsService.StandardReportLogoType == StandardReportLogoTypes.Custom ? SettingsService.CustomReportLogo : null,
                UnitTypes = _unitService.UnitViaReportId,
            };

            foreach (var report in batch.NewReport(config))
            {
                // Each report is generated before its page count and page sizes are read.
                report.GenerateReport();
                for (var i = 0; i < report.PageCount; i++)
                {
                    var size = ((CustomReport)report).Pages[i].Size;
                    var page = document.AddPage();
                    // Each PDF page takes the report page's size converted from millimetres to
                    // points. For example, 210 x 297 mm becomes about 595.3 x 841.9 points.
                    page.Width = XUnit.FromMillimeter(size.Width);
                    page.Height = XUnit.FromMillimeter(size.Height);
                    var rc = new PdfRenderContextEx(OxyColors.Transparent, page);
                    // The viewport maps the whole page, in points, onto the report's millimetre
                    // space, so DrawPage can draw in millimetres on a transparent background.
                    rc.SetViewport(0, 0, page.Width.Point, page.Height.Point, size.Width, size.Height, true);
                    report.DrawPage(i, rc);
                }
            }
        }

        /// <summary>
        /// Writes the batch on the next sheet; lastSheetUsed moves on to it.
        /// </summary>
        public override void AddToExcel(string indexedRelativePath, FlexCel.Core.ExcelFile excel, ref int lastSheetUsed)
        {
            var batch = GetBatch(indexedRelativePath, out var project);
            if (batch == null)
                return;

            // The counter moves on before the export, so a caller starting at 0 has sheet 1
            // written. A path that is not a batch leaves the counter unchanged.
            lastSheetUsed = lastSheetUsed + 1;
            new BatchExporter(excel, project, batch, lastSheetUsed, true, SettingsService.ExportType).Export();
        }
    }

    /// <summary>
    /// Indexes PDF files, opens them in the platform's PDF viewer, and adds their pages to a
    /// combined report.
    /// </summary>
    public class PdfFileIndexingService : BaseFileIndexingService<PdfIndexed>
    {
        public PdfFileIndexingService(IIndexingService indexingService) : base(indexingService)
        {
        }

        public override Task OpenViewer(IPageModelCoreMethods coreMethods, string indexedRelativePath)
        {
            // The viewer is resolved from the container on each call and gets the absolute path.
            // Nothing is awaited, so a completed task is returned.
            FreshIOC.Container.Resolve<IPdfViewer>().OpenPdf(Path.Combine(IndexingService.IndexedRoot, indexedRelativePath));
            return Task.FromResult(true);
        }

        public override void AddPagesToDocument(string indexedRelativePath, PdfDocument document)
        {
            // Import mode lets the source's pages be added to another document. The source is
            // closed after all its pages are copied.
            using (var source = PdfSharp.Pdf.IO.PdfReader.Open(Path.Combine(IndexingService.IndexedRoot, indexedRelativePath), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                foreach (var page in source.Pages)
                    document.AddPage(page);
            }
        }
    }
}
