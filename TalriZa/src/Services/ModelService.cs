/*
 * Builds Project, Batch and Message objects at paths under the indexing service's root and loads
 * or saves them through sync classes. Batch types must first be registered with RegisterBatch,
 * which links each type to its sync class, GUI and IndexedType. Lookups for an unregistered type
 * throw or return a default. Most members lock on the instance, and every sync also passes a pause
 * gate made of two volatile flags. Pause can use the gate to hold back new reads and writes and
 * wait for the one that is running. When a sync reports a change to a file under the indexed root,
 * the indexing service is told about that file, and in some cases its folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using TalriZa.Model;
using TalriZa.Portable;
using System.IO;
using Xamarin.Forms;
using TalriZa.Helpers;

namespace TalriZa.Services
{
    public class ModelService : IModelService
    {

        private IIndexingService _indexingService;
        private ISettingsService _settingsService;

        /// <summary>
        /// Pause sets _blocked and Resume clears it. _syncing is true while a sync is between its
        /// gate check and its finally block.
        /// </summary>
        private volatile bool _blocked = false;
        private volatile bool _syncing = false;
        /// <summary>
        /// Filled only by RegisterBatch and keyed by the exact batch class. Registering the same
        /// class twice makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<Type, BatchInfo> _batchSyncs = new Dictionary<Type, BatchInfo>();
        private SystemUnits _systemUnits = new SystemUnits();

        public ModelService(IIndexingService indexingService, ISettingsService settingService)
        {
            _indexingService = indexingService;
            _settingsService = settingService;

            // Units load here so that every batch built later gets the configured units, because
            // _systemUnits is handed to each batch constructor.
            Units.LoadUnitsFromSettings(_settingsService);
        }

        public SystemUnits Units
        {
            get
            {
                return _systemUnits;
            }
        }


        /// <summary>
        /// Builds the full path from root, project folder, projectRelativePath and batchName plus
        /// the registered extension. It then lets NextAvailableFilename pick a free file name and
        /// returns that name relative to the projectRelativePath folder, without its extension.
        /// </summary>
        public string GetNextAvailableBatchName<T>(Project project, string projectRelativePath, string batchName)
        {
            lock (this)
            {
                if (_batchSyncs.TryGetValue(typeof(T), out BatchInfo info))
                {
                    var filePath = FileSystemHelper.NextAvailableFilename(Path.Combine(_indexingService.IndexedRoot,
                         project.GetIndexedRelativePath(_indexingService.IndexedRoot), Path.Combine(projectRelativePath, batchName + info.IndexedType.GetInfo().Extension)));

                    return Path.ChangeExtension(PathHelper.RelativePathTo(Path.Combine(_indexingService.IndexedRoot,
                         project.GetIndexedRelativePath(_indexingService.IndexedRoot), projectRelativePath), filePath), null);
                }
            }
            // Reached only when T was never registered.
            throw new Exception("Unable to find syncing object for batch at " + projectRelativePath);


        }

        /// <summary>
        /// projectRelativePath has no extension, because the registered one is added. The batch is
        /// loaded read-only (no create, full refresh, no save), and only if its file exists. A
        /// batch that has not been saved yet comes back unloaded, and no file is created.
        /// </summary>
        public T GetBatch<T>(Project project, string projectRelativePath, BatchSync.Flags flags = BatchSync.Flags.All) where T : Batch
        {
            lock (this)
            {
                if (_batchSyncs.TryGetValue(typeof(T), out BatchInfo info))
                {
                    var filePath = Path.Combine(_indexingService.IndexedRoot,
                         project.GetIndexedRelativePath(_indexingService.IndexedRoot),
                         projectRelativePath + info.IndexedType.GetInfo().Extension);

                    // Needs T to have a (Project, string, SystemUnits) constructor, or Activator
                    // throws.
                    T item = Activator.CreateInstance(typeof(T), new object[] { project, filePath, _systemUnits }) as T;
                    if (File.Exists(item.SqliteFilePath))
                    {
                        SyncBatch(info.SyncType, item, false, true, false, flags);
                    }
                    return item;
                }
            }
            throw new Exception("Unable to find syncing object for batch at " + projectRelativePath);
        }

        /// <summary>
        /// Here projectRelativePath already carries its extension. The first registered type whose
        /// extension matches, ignoring case, decides the class. Unlike GetBatch&lt;T&gt;, the sync
        /// runs even when the file is missing.
        /// </summary>
        public Batch GetBatch(Project project, string projectRelativePath, BatchSync.Flags flags = BatchSync.Flags.All)
        {
            lock (this)
            {
                foreach (KeyValuePair<Type, BatchInfo> item in _batchSyncs)
                {
                    if (String.Compare(item.Value.IndexedType.GetInfo().Extension, Path.GetExtension(projectRelativePath), StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        var filePath = Path.Combine(_indexingService.IndexedRoot, project.GetIndexedRelativePath(_indexingService.IndexedRoot), projectRelativePath);
                        Batch batch = Activator.CreateInstance(item.Key, new object[] { project, filePath, _systemUnits }) as Batch;
                        SyncBatch(item.Value.SyncType, batch, false, true, false, flags);
                        return batch;
                    }
                }
            }
            throw new Exception("Unable to find syncing object for batch at " + projectRelativePath);


        }

        public Batch GetBatchAtFullPath(Project project, string fullPath, BatchSync.Flags flags = BatchSync.Flags.All)
        {
            lock (this)
            {
                foreach (KeyValuePair<Type, BatchInfo> item in _batchSyncs)
                {
                    if (String.Compare(item.Value.IndexedType.GetInfo().Extension, Path.GetExtension(fullPath), StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // The full path is used as given, with no check that it lies under the
                        // indexed root.
                        Batch batch = Activator.CreateInstance(item.Key, new object[] { project, fullPath, _systemUnits }) as Batch;
                        SyncBatch(item.Value.SyncType, batch, false, true, false, flags);
                        return batch;
                    }
                }
            }

            throw new Exception("Unable to find syncing object for batch at " + fullPath);


        }

        /// <summary>
        /// createIfNotExist is true, so unless the project is a dummy, ProjectSync creates its
        /// folder with Reports and Documents subfolders even though nothing is saved.
        /// </summary>
        public Project GetProjectAtFullPath(string name, string fullPath)
        {
            lock (this)
            {
                Project project = new Project("", name, fullPath, false);
                Sync<Project, ProjectSync>(project, true, false, false);
                return project;
            }
        }

        public Message GetMessage(Project project, string projectRelativePath)
        {

            lock (this)
            {
                var filePath = Path.Combine(_indexingService.IndexedRoot,
                        project.GetIndexedRelativePath(_indexingService.IndexedRoot),
                        projectRelativePath);
                Message note = new Message(filePath);
                // createIfNotExist is true and canSave is left at false.
                Sync<Message, MessageSync>(note, true, false);
                return note;
            }
        }

        /// <summary>
        /// Returns null for a type that was never registered.
        /// </summary>
        public BatchGui GetBatchGui(Type batchType)
        {
            lock (this)
            {
                if (_batchSyncs.TryGetValue(batchType, out BatchInfo info))
                {
                    return info.BaseGui;
                }
            }

            return null;
        }

        /// <summary>
        /// The resource name comes from the registered IndexedType, and an unregistered type gives
        /// "".
        /// </summary>
        public string GetBatchDescription(Type batchType)
        {
            lock (this)
            {
                if (_batchSyncs.TryGetValue(batchType, out BatchInfo info))
                {
                    return AppResources.ResourceManager.GetString(info.IndexedType.GetInfo().Resource);
                }
            }

            return "";
        }

        public IndexedType GetBatchIndexedType(Type batchType)
        {
            lock (this)
            {
                if (_batchSyncs.TryGetValue(batchType, out BatchInfo info))
                {
                    return info.IndexedType;
                }
            }

            return IndexedType.UnknownFile;
        }

        /// <summary>
        /// Goes through every IndexedType value, registered or not, and looks only at those whose
        /// info is an IndexedBatchFileAttribute.
        /// </summary>
        public IndexedType GetBatchIndexedType(string talriZaReportId)
        {
            lock (this)
            {
                // The first type whose TalriZaReportId matches is returned. Duplicate ids resolve
                // to whichever enum value comes first.
                foreach (IndexedType type in Enum.GetValues(typeof(IndexedType)))
                {
                    if (type.GetInfo() is IndexedBatchFileAttribute info)
                    {
                        if (info.TalriZaReportId == talriZaReportId)
                        {
                            return type;
                        }
                    }

                }
            }

            return IndexedType.UnknownFile;
        }

        /// <summary>
        /// A linear search through the registrations. UnknownFile or any type that was never
        /// registered gives null.
        /// </summary>
        public Type GetBatchType(IndexedType indexedType)
        {
            lock (this)
            {
                foreach (KeyValuePair<Type, BatchInfo> item in _batchSyncs)
                {
                    if (item.Value.IndexedType == indexedType)
                    {
                        return item.Key;
                    }
                }
            }

            return null;
        }

        public Project GetProjectFromIndexedFilePath(string indexedRelativePath)
        {
            GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(indexedRelativePath, out Project project, out string relBatchPath);
            return project;
        }

        /// <summary>
        /// If the path relative to Data is empty or begins with '.', it is treated as lying outside
        /// Data and handled as a loose batch. Otherwise its first segment names the project. For
        /// example, a relative value of Alpha/Reports/r with the platform separator gives project
        /// Alpha. The batch path is then taken relative to Data/Alpha.
        /// </summary>
        public void GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(string indexedRelativePath, out Project project, out string projectRelativeBatchFilePath)
        {
            lock (this)
            {
                // The indexedFilePath is relative to the 'IndexedRoot'. The file could be a batch file or a file in the 'Documents' folder.
                // We there must determine if it's for a project file in the 'Data' folder or a batch file in the 'Batches' folder.

                var relative = PathHelper.RelativePathTo("Data", indexedRelativePath);
                if (String.IsNullOrEmpty(relative) || relative.StartsWith("."))
                {
                    // Not a project file, must be a batch file outside of a project
                    // For now, just create a temporary project and return it.
                    project = new Project(_indexingService.IndexedRoot, "Batches", true);
                    // This temporary project is never loaded through Sync. It only marks the
                    // Batches folder for cloud synchronisation.
                    project.CloudSynchronize = true;
                    projectRelativeBatchFilePath = PathHelper.RelativePathTo("Batches", indexedRelativePath);
                    return;
                }

                string projName = relative.Split(Path.DirectorySeparatorChar).First();
                project = new Project(Path.Combine(_indexingService.IndexedRoot, "Data"), projName, false);
                // Loading with createIfNotExist may create the project's folders if they are
                // missing.
                Sync<Project, ProjectSync>(project, true, false, false);
                projectRelativeBatchFilePath = PathHelper.RelativePathTo(Path.Combine("Data", projName), indexedRelativePath);
            }
        }

        /// <summary>
        /// Loads, and if needed creates, the project under Data. NewProject below only builds the
        /// object and leaves the disk alone.
        /// </summary>
        public Project GetProject(string name)
        {
            lock (this)
            {
                Project project = new Project(Path.Combine(_indexingService.IndexedRoot, "Data"), name, false);
                Sync<Project, ProjectSync>(project, true, false);
                return project;
            }
        }

        public Project NewProject(string name)
        {
            lock (this)
            {
                return new Project(Path.Combine(_indexingService.IndexedRoot, "Data"), name, false);
            }
        }

        /// <summary>
        /// Decides from the folder alone, so an empty Data/name folder counts as an existing
        /// project.
        /// </summary>
        public bool ProjectExists(string name)
        {
            lock (this)
            {
                return Directory.Exists(Path.Combine(_indexingService.IndexedRoot, "Data", name));
            }
        }

        /// <summary>
        /// V is stored only as a Type and created again through Activator on each sync, so it needs
        /// a parameterless constructor.
        /// </summary>
        public void RegisterBatch<T, V>(IndexedType indexedType, BatchGui gui) where T : Batch where V : BatchSync
        {
            lock (this)
            {
                _batchSyncs.Add(typeof(T), new BatchInfo { IndexedType = indexedType, SyncType = typeof(V), BaseGui = gui });
            }
        }

        public void RenameProject(Project project, string name)
        {
            lock (this)
            {
                // See if the directory already exists and rename
                string folderPath = Path.GetDirectoryName(project.SqliteFilePath);
                string newPath = Path.Combine(_indexingService.IndexedRoot, "Data", name);
                // The comparison is case-sensitive, so a rename that changes only letter case also
                // moves the folder. The directory path is reassigned afterwards.
                if (!project.Name.Equals(name, StringComparison.Ordinal) && File.Exists(project.SqliteFilePath))
                {
                    // Directory.Move throws if the target folder already exists. The exception
                    // then escapes before the index updates and before ProjectDirectoryPath
                    // changes.
                    Directory.Move(folderPath, newPath);
                    // The old folder is reported with true changed to false, and the new folder
                    // with true.
                    _indexingService.UpdateFolder(PathHelper.RelativePathTo(_indexingService.IndexedRoot, folderPath), false, false);
                    _indexingService.UpdateFolder(PathHelper.RelativePathTo(_indexingService.IndexedRoot, newPath), true, false);
                }

                // Must change the project name, as it's no longer the same
                project.ProjectDirectoryPath = newPath;
            }
        }

        /// <summary>
        /// Builds a new sync object for every call and holds the instance lock for the whole sync.
        /// _syncing is cleared in finally, so a throwing sync cannot leave Pause waiting for it.
        /// The index update happens after the lock is released.
        /// </summary>
        public bool SyncBatch(Type syncType, Batch item, bool createifNotExist = false, bool fullRefresh = false, bool canSave = true, BatchSync.Flags flags = BatchSync.Flags.All)
        {
            bool result = false;

            lock (this)
            {
                WaitUntilNotBlocked();
                try
                {
                    result = (Activator.CreateInstance(syncType) as BatchSync).Sync(item, createifNotExist, fullRefresh, canSave, (int)flags);
                }
                finally
                {
                    _syncing = false;
                }
            }

            // Only files whose path starts with IndexedRoot under a culture-sensitive comparison
            // are reported. Files elsewhere are synced but not indexed.
            if (result && item.SqliteFilePath.StartsWith(_indexingService.IndexedRoot, StringComparison.CurrentCulture))
            {
                _indexingService.UpdateFile(PathHelper.RelativePathTo(_indexingService.IndexedRoot, item.SqliteFilePath));
            }

            return result;
        }

        /// <summary>
        /// Same gate and index update as SyncBatch, but V is created with new() instead of
        /// Activator.
        /// </summary>
        public bool Sync<T, V>(T item, bool createifNotExist = false, bool fullRefresh = false, bool canSave = false) where T : BaseItem where V : BaseSync<T>, new()
        {
            bool result = false;

            lock (this)
            {
                WaitUntilNotBlocked();
                try
                {
                    result = new V().Sync(item, createifNotExist, fullRefresh, canSave);
                }
                finally
                {
                    _syncing = false;
                }
            }

            if (result && item.SqliteFilePath.StartsWith(_indexingService.IndexedRoot, StringComparison.CurrentCulture))
            {
                // If somehow this file got synchronized outside of the IndexingService, we need to let it know the file has
                // changed.
                _indexingService.UpdateFile(PathHelper.RelativePathTo(_indexingService.IndexedRoot, item.SqliteFilePath));
            }

            return result;
        }

        /// <summary>
        /// Pause sets _blocked before waiting on _syncing. Pause itself takes no lock, so a sync
        /// that has already passed the _blocked check is allowed to finish first.
        /// </summary>
        /// <summary>
        /// Waits while Pause blocks reads and writes, and marks one as running. _syncing is set before
        /// _blocked is read, as Pause sets _blocked before it reads _syncing, so the two never pass
        /// each other.
        /// </summary>
        private void WaitUntilNotBlocked()
        {
            while (true)
            {
                _syncing = true;
                Thread.MemoryBarrier();
                if (!this._blocked) break;
                _syncing = false;
                // The caller still holds the instance lock while it sleeps here. So until Resume,
                // any other thread entering a locked member waits as well.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Returns once no sync is between its gate check and its finally block. A sync that sees
        /// _blocked clears _syncing again, so Pause may briefly see true and sleep. Every Pause
        /// needs a later Resume, or every sync waits forever.
        /// </summary>
        public void Pause()
        {
            _blocked = true;
            Thread.MemoryBarrier();
            while (_syncing) Thread.Sleep(1); // Wait for any current read / write to finish..
        }

        /// <summary>
        /// Takes no lock, so it can run while a waiting sync holds the instance lock.
        /// </summary>
        public void Resume()
        {
            _blocked = false;
        }

        public bool SyncBatch(Batch batch, BatchSync.Flags flags = BatchSync.Flags.All)
        {
            lock (this)
            {
                // Looks up the exact runtime class, so a subclass of a registered type throws
                // KeyNotFoundException. The nested SyncBatch call re-enters the same lock, which
                // Monitor allows.
                var bs = _batchSyncs[batch.GetType()];
                // The flags parameter is forwarded; this call allows creating and saving the file.
                return SyncBatch(bs.SyncType, batch, true, false, true, flags);
            }
        }

        /// <summary>
        /// Always allows creation. The folder, not just the file, is re-indexed, but only when
        /// something was saved and the file lies under the indexed root.
        /// </summary>
        public bool SyncProject(Project project, bool canSave = true)
        {
            lock (this)
            {
                bool changed = Sync<Project, ProjectSync>(project, true, false, canSave);
                if (changed && canSave && project.SqliteFilePath.StartsWith(_indexingService.IndexedRoot, StringComparison.CurrentCulture))
                {
                    _indexingService.UpdateFolder(PathHelper.RelativePathTo(_indexingService.IndexedRoot, Path.GetDirectoryName(project.SqliteFilePath)), true, false);
                }

                return changed;
            }
        }

        /// <summary>
        /// Always allows creation and saving. The containing folder is re-indexed on any change,
        /// without the root-prefix check used for projects.
        /// </summary>
        public bool SyncMessage(Message note)
        {
            lock (this)
            {
                bool changed = Sync<Message, MessageSync>(note, true, false, true);
                if (changed)
                {
                    _indexingService.UpdateFolder(PathHelper.RelativePathTo(_indexingService.IndexedRoot, Path.GetDirectoryName(note.SqliteFilePath)), true, false);
                }
                return changed;
            }
        }

        /// <summary>
        /// Only checks that no file holds the target name. If the batch's file exists, asking for
        /// its current name returns false.
        /// </summary>
        public bool BatchCanRename(Batch batch, string name)
        {
            lock (this)
            {
                string folderPath = Path.GetDirectoryName(batch.SqliteFilePath);
                string ext = Path.GetExtension(batch.SqliteFilePath);

                return !File.Exists(Path.Combine(folderPath, name + ext));
            }
        }

        /// <summary>
        /// An unregistered T gives false, not an exception.
        /// </summary>
        public bool BatchExists<T>(Project project, string projectRelativePath)
        {
            lock (this)
            {
                if (_batchSyncs.TryGetValue(typeof(T), out BatchInfo bI))
                {
                    var filePath = Path.Combine(_indexingService.IndexedRoot,
                        project.GetIndexedRelativePath(_indexingService.IndexedRoot),
                        projectRelativePath + bI.IndexedType.GetInfo().Extension);

                    return File.Exists(filePath);
                }
            }

            return false;
        }

        public bool MessageExists(Project project, string projectRelativePath)
        {
            lock (this)
            {
                var filePath = Path.Combine(_indexingService.IndexedRoot,
                    project.GetIndexedRelativePath(_indexingService.IndexedRoot),
                    projectRelativePath + IndexedType.MessageFile.GetInfo().Extension);

                return File.Exists(filePath);
            }
        }

        public void RenameBatch(Batch batch, string name)
        {
            lock (this)
            {
                string folderPath = Path.GetDirectoryName(batch.SqliteFilePath);
                string ext = Path.GetExtension(batch.SqliteFilePath);
                string newPath = Path.Combine(folderPath, name + ext);

                // The file is moved only when the name differs under an ordinal comparison and the
                // file exists. SqliteFilePath is repointed either way, so an unsaved batch is
                // simply saved under the new name later.
                if (!batch.Name.Equals(name, StringComparison.Ordinal) && File.Exists(batch.SqliteFilePath))
                {
                    // File.Move throws if the target file exists. BatchCanRename can be called
                    // first to check.
                    File.Move(batch.SqliteFilePath, newPath);
                    // Both the new and the old path are reported, so the index can add one entry
                    // and drop the other.
                    _indexingService.UpdateFile(PathHelper.RelativePathTo(_indexingService.IndexedRoot, newPath));
                    _indexingService.UpdateFile(PathHelper.RelativePathTo(_indexingService.IndexedRoot, batch.SqliteFilePath));
                }
                batch.SqliteFilePath = newPath;
            }
        }

        public void RenameMessage(Message note, string name)
        {
            lock (this)
            {
                string folderPath = Path.GetDirectoryName(note.SqliteFilePath);
                string ext = Path.GetExtension(note.SqliteFilePath);
                string newPath = Path.Combine(folderPath, name + ext);

                if (!note.Name.Equals(name, StringComparison.Ordinal) && File.Exists(note.SqliteFilePath))
                {
                    // Same move-then-index order as RenameBatch. An existing target makes
                    // File.Move throw before SqliteFilePath changes.
                    File.Move(note.SqliteFilePath, newPath);
                    _indexingService.UpdateFile(PathHelper.RelativePathTo(_indexingService.IndexedRoot, newPath));
                    _indexingService.UpdateFile(PathHelper.RelativePathTo(_indexingService.IndexedRoot, note.SqliteFilePath));
                }
                note.SqliteFilePath = newPath;
            }
        }



        /// <summary>
        /// One registration record per batch class, created by RegisterBatch and never changed.
        /// </summary>
        internal class BatchInfo
        {
            public BatchGui BaseGui { get; set; }
            public IndexedType IndexedType { get; set; }
            public Type SyncType { get; set; }
        }

    }
}
