/*
 * Exports an indexed appearance batch file to its own worksheet in a FlexCel workbook, and
 * inherits all other indexing behaviour from BatchFileIndexingService. The constructor passes its
 * seven services straight to the base. AddToExcel turns the indexed path into a project and a
 * batch path, loads the batch, and exports it only when it is an AppearanceBatch.
 */
using System;
using System.Linq;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class AppearanceBatchFileIndexingService : BatchFileIndexingService
    {
        public AppearanceBatchFileIndexingService(
            IConnectivity connectivity, IApplicationInfoService applicationInfoService, IIndexingService indexingService,
            IModelService modelService, ISettingsService settingsService, IImageSourceRaw imageSourceRaw, IUnitService unitService) : base
            (connectivity, applicationInfoService, indexingService, modelService, settingsService, imageSourceRaw, unitService)
        {

        }


        public override void AddToExcel(string indexedRelativePath, FlexCel.Core.ExcelFile excel, ref int lastSheetUsed)
        {
            Project project;
            string batchrelativepath;
            ModelService.GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(indexedRelativePath, out project, out batchrelativepath);
            // The as-cast gives null when the loaded batch is another type or when none was
            // returned, so such files add no sheet.
            var Batch = ModelService.GetBatch(project, batchrelativepath, BatchSync.Flags.All) as AppearanceBatch;

            if (Batch != null)
            {
                // The shared ref counter goes up by one only for an exported batch. Starting from
                // 3, this batch is written to sheet 4 and the caller sees 4.
                lastSheetUsed = lastSheetUsed + 1;
                var exporter = new AppearanceBatchExporter(excel, project, Batch, lastSheetUsed,true, SettingsService.ExportType);
                exporter.Export();
            }

        }
    }
}
