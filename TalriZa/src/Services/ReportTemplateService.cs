/*
 * Reads report template archives found under the indexing root. Each archive can hold an "info"
 * entry with the settings and a "design" entry with the report layout; each entry is copied into
 * memory and deserialised without compression. Loading a design also gives every batch in the
 * report an empty batch of its mobile batch type, under one blank project, and resets that batch's
 * units from the unit service's report-id map. All public methods lock the service instance, so
 * archive reads from different threads run one at a time.
 */
using TalriZa.Helpers;
using TalriZa.Model;
using SharpCompress.Archives;
using SharpCompress.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TalriZa.Services
{
    public class ReportTemplateService : IReportTemplateService
    {
        private IIndexingService _indexingService;
        private IModelService _modelService;
        private IUnitService _unitService;

        public ReportTemplateService(IIndexingService indexingService, IModelService modelService, IUnitService unitService)
        {
            _indexingService = indexingService;
            _modelService = modelService;
            _unitService = unitService;
        }

        /// <summary>
        /// The batch type is built by reflection and needs a constructor taking a project, a string
        /// and the model's units; every batch built here has HasDateTime set to true.
        /// </summary>
        private Batch CreateEmptyBatch(Project project, Type batchType)
        {
            Batch batch = (Batch)Activator.CreateInstance(batchType, project, "", _modelService.Units);
            batch.HasDateTime = true;
            return batch;
        }

        private CustomReport LoadDesign(Stream stream)
        {
            CustomReport report = null;

            // LeaveStreamOpen leaves the caller's stream open, so the caller's using block stays
            // the only owner of the file handle.
            using (var zipFile = ArchiveFactory.Open(stream, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }))
            {
                // Entries are matched by exact key, and without a "design" entry the method
                // returns null.
                var designEntry = zipFile.Entries.FirstOrDefault(x => x.Key == "design");
                if (designEntry != null)
                {
                    using (var designEntryStream = designEntry.OpenEntryStream())
                    {
                        using (var designEntryMs = new MemoryStream())
                        {
                            // The entry is copied to a MemoryStream and rewound to position 0,
                            // because CopyTo leaves the position at the end and the deserialiser
                            // must read from the start.
                            designEntryStream.CopyTo(designEntryMs);
                            designEntryMs.Position = 0;
                            report = SerialisationHelper.DeserialiseFromStreamNoCompression<CustomReport>(designEntryMs);
                        }
                    }

                    // One blank project is shared by all of this report's placeholder batches.
                    Project p = new Project("", "", true);

                    foreach (KeyValuePair<int, ReportBatchInfo> kvp in report.Batches)
                    {
                        // The stored type name maps to an indexed type, which in turn maps to the
                        // runtime Type used for the placeholder.
                        IndexedType it = _modelService.GetBatchIndexedType(kvp.Value.MobileBatchTypeName);
                        Type type = _modelService.GetBatchType(it);

                        kvp.Value.Batch = CreateEmptyBatch(p, type);
                        kvp.Value.ResetBatchUnits(_unitService.UnitViaReportId);
                    }
                }
            }

            return report;
        }

        private CustomReportSettings LoadSettings(Stream stream)
        {
            CustomReportSettings settings = null;

            using (var zipFile = ArchiveFactory.Open(stream, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }))
            {
                var settingsEntry = zipFile.Entries.FirstOrDefault(x => x.Key == "info");
                // Without an "info" entry the result stays null, which callers treat as having no
                // settings.
                if (settingsEntry != null)
                {
                    using (var settingsEntryStream = settingsEntry.OpenEntryStream())
                    {
                        using (var settingsEntryMs = new MemoryStream())
                        {
                            settingsEntryStream.CopyTo(settingsEntryMs);
                            settingsEntryMs.Position = 0;
                            settings = SerialisationHelper.DeserialiseFromStreamNoCompression<CustomReportSettings>(settingsEntryMs);
                        }
                    }
                }
            }

            return settings;
        }

        public CustomReportSettings GetReportSettings(ReportTemplateIndexed reportTemplate)
        {
            // The lock on the instance is shared by all three public methods.
            lock (this)
            {
                string reportPathFile = Path.Combine(_indexingService.IndexedRoot, reportTemplate.FilePath);

                using (FileStream fs = new FileStream(reportPathFile, FileMode.Open, FileAccess.Read))
                {
                    return LoadSettings(fs);
                }
            }
        }

        public CustomReport GetReportTemplate(ReportTemplateIndexed reportTemplate)
        {
            lock (this)
            {
                string reportPathFile = Path.Combine(_indexingService.IndexedRoot, reportTemplate.FilePath);

                using (FileStream fs = new FileStream(reportPathFile, FileMode.Open, FileAccess.Read))
                {
                    var cr = LoadDesign(fs);
                    // The template's name comes from its file name, so "Designs/Weekly.zip" gives
                    // "Weekly".
                    var name = Path.GetFileNameWithoutExtension(reportPathFile);
                    cr.Name = name;
                    return cr;
                }
            }
        }

        public List<ReportTemplateIndexed> GetReportTemplates()
        {
            lock (this)
            {
                // Lists the templates indexed under the "Designs" folder.
                List<ReportTemplateIndexed> indexed = _indexingService.GetIndexed<ReportTemplateIndexed>("Designs", true, false);
                return indexed;
            }
        }
    }
}
