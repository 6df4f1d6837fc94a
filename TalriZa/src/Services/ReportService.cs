/*
 * Builds PDF reports and saves and loads custom report designs. GenerateReport and
 * GetPossibleReportOutputs walk indexed files under include paths, filtered by exclude paths, and
 * either add each file's pages to one PDF or OR together the outputs its batches allow. Custom
 * reports are drawn page by page onto a PDF. They are also stored as a zip holding a "design"
 * entry, an "info" entry and, per batch key, "batch.{key}" and "project.{key}" database copies.
 * LoadCustomReport reads back the same entry names and rebuilds each batch, either from the
 * embedded copies or as an empty batch. Saving and loading both stage files in the system temp
 * folder and delete them before moving on.
 */
using TalriZa.Helpers;
using TalriZa.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SharpCompress.Writers;
using SharpCompress.Common;
using SharpCompress.Archives;
using TalriZa.Services;
using PdfSharp.Pdf;
using OxyPlot;
using PdfSharp.Drawing;

namespace TalriZa.Services
{
    public class ReportService : IReportService
    {
        IIndexingService _indexingService;
        IModelService _modelService;
        IUnitService _unitService;

        public ReportService(IIndexingService indexingService, IModelService modelService, IUnitService unitService)
        {
            _indexingService = indexingService;
            _modelService = modelService;
            _unitService = unitService;
        }

        /// <summary>
        /// Generates a pdf version of a custom report
        /// </summary>
        /// <param name="report">Report to export</param>
        /// <param name="document">Resulting pdf document</param>
        public void GenerateCustomReport(CustomReport report, PdfDocument document)
        {
            document.Options.CompressContentStreams = true;
            document.Options.NoCompression = false;

            // Statistics are calculated, the report expanded and statistics updated, in that
            // order, before any page is drawn, so PageCount and every drawn page come from the
            // expanded report.
            report.CalculateStatistics();
            report.ExpandReport();
            report.UpdateStatistics();

            for (int i = 0; i < report.PageCount; i++)
            {
                var page = document.AddPage();
                // Report page sizes are in millimetres; XUnit converts them to PDF points.
                page.Width = XUnit.FromMillimeter(report.Pages[i].Size.Width);
                page.Height = XUnit.FromMillimeter(report.Pages[i].Size.Height);
                // Alpha 0 makes the render context's background fully transparent.
                var rc = new PdfRenderContextEx(OxyColor.FromArgb(0, 255, 255, 255), page);
                const double dpi = 72.0;
                // A PDF point is 1/72 inch, so points times 25.4/72 gives millimetres and the
                // viewport maps report millimetres onto page points. For a 210 mm wide page, 210
                // mm is about 595.3 pt, and 595.3 × 25.4 / 72 gives back 210.
                rc.SetViewport(0.0, 0.0, page.Width, page.Height, 
                    page.Width * (25.4 / dpi), page.Height * (25.4 / dpi), true);

                report.DrawPage(i, rc);
            }

            // Don't allow empty pdfs
            if (document.PageCount == 0)
                document.AddPage();
        }

        /// <summary>
        /// Creates the destination folder first; FileMode.Create overwrites any existing file at
        /// the path.
        /// </summary>
        public async Task GenerateCustomReport(CustomReport report, string destinationPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

            using (var fs = new FileStream(destinationPath, FileMode.Create))
                await GenerateCustomReport(report, fs);
        }

        /// <summary>
        /// Builds and saves the PDF on a thread-pool thread; Save is told not to close the
        /// destination, so the caller still owns the stream.
        /// </summary>
        public async Task GenerateCustomReport(CustomReport report, Stream destination)
        {
            await Task.Run(() =>
            {
                var document = new PdfDocument();

                GenerateCustomReport(report, document);

                document.Save(destination, false);
            });
        }


        /// <summary>
        /// Each include path is expanded recursively, including itself. A file is skipped when its
        /// path begins with an exclude path plus a separator. For example, excluding "A/B" drops
        /// "A/B/c" but keeps "A/B" itself and "A/BC/d". Overlapping include paths add a file's
        /// pages once per path and count it each time. The returned name is the single processed
        /// file's name without extension, or an empty string when zero or several were processed.
        /// </summary>
        public Task<string> GenerateReport(IEnumerable<string> includeIndexedRelativePaths, string destinationPath, IEnumerable<string> excludeIndexedRelativePaths = null)
        {
            return Task.Run(() =>
            {
                PdfDocument document = new PdfDocument();
                document.Options.CompressContentStreams = true;
                document.Options.NoCompression = false;

                List<BaseIndexed> processedFiles = new List<BaseIndexed>();

                foreach (var relativePath in includeIndexedRelativePaths)
                {
                    var children = _indexingService.GetIndexed(relativePath, recurse: true, includeSelf: true);

                    foreach (var indexedFile in children)
                    {
                        if (excludeIndexedRelativePaths == null || !excludeIndexedRelativePaths.Any(x => indexedFile.FilePath.StartsWith(x + Path.DirectorySeparatorChar)))
                        {
                            processedFiles.Add(indexedFile);

                            _indexingService.AddPagesToDocument(indexedFile.FilePath, document);
                        }
                    }
                }

                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

                // An empty PDF is not saved; one blank page is added instead.
                if (document.PageCount == 0)
                    document.AddPage();

                document.Save(destinationPath);

                return processedFiles.Count == 1 ? Path.GetFileNameWithoutExtension(processedFiles[0].FilePath) : "";
            });
        }


        /// <summary>
        /// Uses the same include and exclude filtering as GenerateReport. Only BatchIndexed items
        /// add flags: any batch adds Summary and Readings, and Collects, Photos and Map follow that
        /// batch's own flags. The result stays None when no batch passes the filter.
        /// </summary>
        public Task<ReportOutputs> GetPossibleReportOutputs(IEnumerable<string> includeIndexedRelativePaths, IEnumerable<string> excludeIndexedRelativePaths = null)
        {
            return Task.Run(() =>
            {
                ReportOutputs outputs = ReportOutputs.None;

                foreach (var relativePath in includeIndexedRelativePaths)
                {
                    var children = _indexingService.GetIndexed(relativePath, recurse: true, includeSelf: true);

                    foreach (var indexedFile in children)
                    {
                        if (excludeIndexedRelativePaths == null || !excludeIndexedRelativePaths.Any(x => indexedFile.FilePath.StartsWith(x + Path.DirectorySeparatorChar)))
                        {
                            var batchFile = indexedFile as BatchIndexed;

                            if (batchFile != null)
                            {
                                outputs |= ReportOutputs.Summary | ReportOutputs.Readings;

                                if (batchFile.HasCollect)
                                    outputs |= ReportOutputs.Collects;

                                if (batchFile.HasPhotos)
                                    outputs |= ReportOutputs.Photos;

                                if (batchFile.HasMapData)
                                    outputs |= ReportOutputs.Map;
                            }
                        }
                    }
                }

                return outputs;
            });
        }

        
        /// <summary>
        /// Writes the report as a Deflate zip. Each batch with a project becomes a pair of database
        /// entries, followed by the serialised "design" entry and the "info" settings entry.
        /// </summary>
        public async Task SaveCustomReport(CustomReport report, string destinationPath)
        {
            await Task.Run(() =>
            {
                using (var fs = new FileStream(destinationPath, FileMode.Create))
                {
                    using (var writer = WriterFactory.Open(fs, ArchiveType.Zip, new WriterOptions(CompressionType.Deflate) { LeaveStreamOpen = false }))
                    {
                        // Holds the XML settings that become the "info" entry.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            foreach (var batchPair in report.Batches)
                            {
                                // A batch gets database entries only when both an export file name
                                // and a project name are found. Embedded batches use their stored
                                // names. Other batches need a batch file path for the file name
                                // and a project file path before the project name is used.
                                if (batchPair.Value.Batch != null && batchPair.Value.Batch.Project != null)
                                {
                                    string batchExportFilePath = null;
                                    string projectName = null;

                                    if (batchPair.Value.Embedded)
                                    {
                                        batchExportFilePath = Path.GetFileName(batchPair.Value.EmbeddedBatchFilePath);
                                    }
                                    else if (!string.IsNullOrEmpty(batchPair.Value.Batch.SqliteFilePath))
                                    {
                                        batchExportFilePath = Path.GetFileName(batchPair.Value.Batch.SqliteFilePath);
                                    }

                                    if (batchPair.Value.Embedded)
                                    {
                                        projectName = batchPair.Value.EmbeddedProjectName;
                                    }
                                    else if (!string.IsNullOrEmpty(batchPair.Value.Batch.Project.SqliteFilePath))
                                    {
                                        projectName = batchPair.Value.Batch.Project.Name;
                                    }

                                    if (batchExportFilePath != null && projectName != null)
                                    {
                                        var batchPath = Path.Combine(Path.GetTempPath(), batchExportFilePath);
                                        // Every batch uses the same temp project file name, so
                                        // each iteration overwrites it and then deletes it.
                                        var projectPath = Path.Combine(Path.GetTempPath(), "project.elx");

                                        // Records the batch path inside its project and the
                                        // project name the first time a batch is saved.
                                        // LoadCustomReport uses these to name its temp files and
                                        // rebuild paths.
                                        if (string.IsNullOrEmpty(batchPair.Value.EmbeddedBatchFilePath))
                                            batchPair.Value.EmbeddedBatchFilePath = Path.Combine(batchPair.Value.Batch.PathInProject,
                                                Path.GetFileName(batchPair.Value.Batch.SqliteFilePath));

                                        if (string.IsNullOrEmpty(batchPair.Value.EmbeddedProjectName))
                                            batchPair.Value.EmbeddedProjectName = batchPair.Value.Batch.Project.Name;

                                        // This changes the live batch and project paths to temp
                                        // files. The original paths and sync states are restored
                                        // once the temp files have been written and deleted.
                                        var originalBatchPath = batchPair.Value.Batch.SqliteFilePath;
                                        var originalProjectPath = batchPair.Value.Batch.Project.SqliteFilePath;
                                        var originalBatchState = batchPair.Value.Batch.LastSyncState;
                                        var originalProjectState = batchPair.Value.Batch.Project.LastSyncState;
                                        batchPair.Value.Batch.SqliteFilePath = batchPath;
                                        batchPair.Value.Batch.Project.SqliteFilePath = projectPath;

                                        batchPair.Value.Batch.LastSyncState = new Batch.StateStruct();
                                        batchPair.Value.Batch.Project.LastSyncState = new Project.StateStruct();

                                        // Syncing against the temp paths with fresh sync states
                                        // writes the batch and project databases that are copied
                                        // into the archive below.
                                        _modelService.SyncBatch(batchPair.Value.Batch, BatchSync.Flags.All);
                                        _modelService.SyncProject(batchPair.Value.Batch.Project, true);

                                        using (FileStream batchFile = new FileStream(batchPair.Value.Batch.SqliteFilePath, FileMode.Open))
                                        {
                                            // The entry name uses the report's dictionary key,
                                            // which LoadCustomReport matches on.
                                            writer.Write(string.Format("batch.{0}", batchPair.Key), batchFile, File.GetLastWriteTime(batchPair.Value.Batch.SqliteFilePath));
                                        }

                                        using (FileStream projectFile = new FileStream(batchPair.Value.Batch.Project.SqliteFilePath, FileMode.Open))
                                        {
                                            writer.Write(string.Format("project.{0}", batchPair.Key), projectFile, File.GetLastWriteTime(batchPair.Value.Batch.Project.SqliteFilePath));
                                        }

                                        File.Delete(batchPath);
                                        File.Delete(projectPath);

                                        batchPair.Value.Batch.SqliteFilePath = originalBatchPath;
                                        batchPair.Value.Batch.Project.SqliteFilePath = originalProjectPath;
                                        batchPair.Value.Batch.LastSyncState = originalBatchState;
                                        batchPair.Value.Batch.Project.LastSyncState = originalProjectState;
                                    }
                                }                                
                            }

                            // Set before serialising so the stored design carries the save time.
                            report.SavedDate = DateTime.Now;

                            using (var designMs = SerialisationHelper.SerialiseToMemoryStreamNoCompression(report))
                            {
                                // A null modified time is passed for the design and info entries.
                                writer.Write("design", designMs, null);

                                // XMLSettings over the empty stream starts from an empty settings
                                // root. Each WriteSetting rewrites the stream, so the position is
                                // reset to 0 afterwards to copy the whole document into the entry.
                                var settings = new XMLSettings(ms);
                                settings.WriteSetting("MinimumTalriZa", "2.0.62");
                                settings.WriteSetting("TalriZa", "2.0.62");
                                ms.Position = 0;

                                writer.Write("info", ms, null);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns null when the archive has no "info" entry. The entry is copied into memory
        /// before it is deserialised.
        /// </summary>
        private CustomReportSettings LoadSettings(Stream stream)
        {
            CustomReportSettings settings = null;

            // LeaveStreamOpen leaves closing the file to the caller.
            using (var archive = ArchiveFactory.Open(stream, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }))
            {
                var entry = archive.Entries.FirstOrDefault(x => x.Key == "info");

                if (entry != null)
                {
                    using (var entryStream = entry.OpenEntryStream())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            entryStream.CopyTo(ms);
                            ms.Position = 0;

                            settings = SerialisationHelper.DeserialiseFromStreamNoCompression<CustomReportSettings>(ms);
                        }
                    }
                }
            }

            return settings;
        }

        /// <summary>
        /// Locking on this instance lets only one caller read report settings at a time. The file
        /// path is taken relative to the indexing root and opened read-only.
        /// </summary>
        public CustomReportSettings GetReportSettings(EdfIndexed report)
        {
            lock (this) // safeguard duplicated reading directions
            {
                using (FileStream fs = new FileStream(Path.Combine(_indexingService.IndexedRoot, report.FilePath),
                    FileMode.Open, FileAccess.Read))
                {
                    return LoadSettings(fs);
                }
            }
        }

        private Batch CreateEmptyBatch(Project project, Type batchType)
        {
            // batchType must have a public constructor taking a project, a string and the model
            // service's units; otherwise Activator throws.
            Batch batch = (Batch)Activator.CreateInstance(batchType, project, "", _modelService.Units);
            batch.HasDateTime = true;

            return batch;
        }

        /// <summary>
        /// Returns null when the archive has no "design" entry. Otherwise every batch in the report
        /// ends up with a Batch object, loaded from its embedded database pair when both entries
        /// exist and created empty otherwise.
        /// </summary>
        public CustomReport LoadCustomReport(string path)
        {
            CustomReport report = null;

            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                using (var archive = ArchiveFactory.Open(fs, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }))
                {
                    var entry = archive.Entries.FirstOrDefault(x => x.Key == "design");

                    if (entry != null)
                    {
                        using (var entryStream = entry.OpenEntryStream())
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                entryStream.CopyTo(ms);
                                ms.Position = 0;

                                report = SerialisationHelper.DeserialiseFromStreamNoCompression<CustomReport>(ms);
                            }
                        }

                        // One placeholder project is shared by all batches that have no embedded
                        // data.
                        Project createdProject = new Project("", "", true);

                        foreach (var batchPair in report.Batches)
                        {
                            var batchEntry = archive.Entries.FirstOrDefault(x => x.Key == string.Format("batch.{0}", batchPair.Key));
                            var projectEntry = archive.Entries.FirstOrDefault(x => x.Key == string.Format("project.{0}", batchPair.Key));

                            if (batchEntry != null && projectEntry != null)
                            {
                                // The temp batch file keeps the stored file name; the project temp
                                // file always has the same name, so each batch overwrites it.
                                string batchExportFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(batchPair.Value.EmbeddedBatchFilePath));
                                string projectExportFile = Path.Combine(Path.GetTempPath(), "project.elx");

                                using (FileStream batchStream = new FileStream(batchExportFile, FileMode.Create))
                                {
                                    using (var es = batchEntry.OpenEntryStream())
                                    {
                                        es.CopyTo(batchStream);
                                    }
                                }

                                using (FileStream projectStream = new FileStream(projectExportFile, FileMode.Create))
                                {
                                    using (var es = projectEntry.OpenEntryStream())
                                    {
                                        es.CopyTo(projectStream);
                                    }
                                }

                                // The project and batch are loaded from the temp copies before
                                // their paths are changed below.
                                Project project = _modelService.GetProjectAtFullPath(batchPair.Value.EmbeddedProjectName, projectExportFile);
                                Batch batch = _modelService.GetBatchAtFullPath(project, batchExportFile, BatchSync.Flags.All);

                                // The loaded objects' paths are then rebuilt under
                                // EmbeddedProjectName, and the temp copies are deleted right
                                // after.
                                project.SqliteFilePath = System.IO.Path.Combine(batchPair.Value.EmbeddedProjectName, "project.elx");
                                batch.SqliteFilePath = System.IO.Path.Combine(batchPair.Value.EmbeddedProjectName, batchPair.Value.EmbeddedBatchFilePath);

                                File.Delete(batchExportFile);
                                File.Delete(projectExportFile);

                                batchPair.Value.Batch = batch;
                                // After loading from disk and connecting to project (and units)
                                batchPair.Value.ResetBatchUnits(_unitService.UnitViaReportId);
                                batchPair.Value.Embedded = true;
                            }
                            else
                            {
                                // The batch type is resolved from the stored type name, so the
                                // empty batch has the same class the report was designed with.
                                IndexedType type = _modelService.GetBatchIndexedType(batchPair.Value.MobileBatchTypeName);
                                var typeInstance = _modelService.GetBatchType(type);
                                batchPair.Value.Batch = CreateEmptyBatch(createdProject, typeInstance);
                                batchPair.Value.ResetBatchUnits(_unitService.UnitViaReportId);
                            }
                        }

                        // Cleared to 0 after every batch has been attached.
                        report.Modified = 0;
                    }
                }
            }

            return report;
        }
    }
}
