/*
 * Adapts indexed EDF custom-report files to the shared file-indexing base. It adds a minimum value
 * from the report's settings to the base details, renders the report's pages into a PDF document,
 * and opens a tabbed modal viewer for the report. Every path passed in is relative to
 * IndexingService.IndexedRoot and is combined with that root before the report service loads the
 * file. Opening the viewer first resolves the owning project from the indexed path, and it does
 * nothing when no project or project-relative path is found.
 */
using Galtadex.Mobile;
using TalriZa.Helpers;        
using TalriZa.Model;
using TalriZa.PageModels;
using PdfSharp.Pdf;       
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;      

namespace TalriZa.Services
{
    public class EdfFileIndexingService : BaseFileIndexingService<EdfIndexed>
    {
        IReportService _reportService;
        IModelService _modelService;

        public EdfFileIndexingService(IIndexingService indexingService, IReportService reportService, IModelService modelService) : base(indexingService)
        {
            _reportService = reportService;
            _modelService = modelService;
        }

        public override BaseIndexed GetDetails(string indexedRelativePath)
        {
            var indexed = base.GetDetails(indexedRelativePath) as EdfIndexed;
            CustomReportSettings reportSettings = _reportService.GetReportSettings(indexed);

            // When no settings come back, MinimumTalriZa keeps the value the base details gave it.
            if (reportSettings != null)
            {
                indexed.MinimumTalriZa = reportSettings.MinimumTalriZa;
            }

            return indexed;
        }

        public override void AddPagesToDocument(string indexedRelativePath, PdfDocument document)
        {
            // The report is loaded from the absolute path, and the report service then writes its
            // pages into the caller's document.
            CustomReport cr = _reportService.LoadCustomReport(Path.Combine(IndexingService.IndexedRoot, indexedRelativePath));
            _reportService.GenerateCustomReport(cr, document);
        }

        public override async Task OpenViewer(IPageModelCoreMethods coreMethods, string indexedRelativePath)
        {
            Project project = null;
            string projectRelativePath = "";
            _modelService.GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(indexedRelativePath, out project, out projectRelativePath);
            if (project != null && !string.IsNullOrEmpty(projectRelativePath))
            {
                // The file is loaded on a thread-pool task, so reading and deserialising it does
                // not block the calling thread before navigation.
                var cr = await Task.Run(() =>
                {
                    return _reportService.LoadCustomReport(Path.Combine(IndexingService.IndexedRoot, indexedRelativePath));
                });

                // The report Id is the file name without its extension, so "Site/Run1.edf" gives
                // "Run1".
                cr.Id = Path.GetFileNameWithoutExtension(indexedRelativePath);

                // This builds a tab container rooted on the template viewer page model, with
                // details and preview tabs. They share one parameter, which carries the project,
                // the folder part of the project-relative path and the loaded report.
                var p = new FreshTabNavigationContainer<ReportTemplateViewerPageModel, ReportTemplateViewerPageModelParameter>
                    (
                        FreshIOC.Container.Resolve<ReportTemplateViewerPageModel>(),
                        new List<FreshBasePageModel<ReportTemplateViewerPageModelParameter>>()
                        {
                                            FreshIOC.Container.Resolve<ReportDetailsPageModel>(),
                                            FreshIOC.Container.Resolve<ReportPreviewPageModel>()
                        }.ToArray(),
                            0,
                            ColorHelper.GaltadexOrange,
                            new ReportTemplateViewerPageModelParameter(project, Path.GetDirectoryName(projectRelativePath), cr, false),
                        "ReportTemplate");

                await coreMethods.PushNewNavigationServiceModal(p);
            }
        }
    }
}
