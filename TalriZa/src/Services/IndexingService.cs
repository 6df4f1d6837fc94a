/*
 * Keeps an in-memory list of indexed files and folders under the sync data root, mirrored in a
 * SQLite table keyed by case-insensitive relative path, with each entry stored as a serialized
 * object. Indexer services registered per IndexedType are resolved from the container on each use;
 * they build entries and handle viewing and PDF or Excel output. Initialise must run first: it
 * loads or rebuilds the table, creates the standard folders, optionally unpacks bundled examples,
 * then scans the tree. The update methods compare disk state with the index and write changes in
 * one transaction while holding the _items lock. Listeners registered for the affected parent
 * folder are then queued on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using SharpCompress.Archives;
using Xamarin.Forms;
using TalriZa.Helpers;
using PdfSharp.Pdf;
using FlexCel.Core;
using SQLitePCL.pretty;
using TalriZa.Model;
using TalriZa.Extensions;

namespace TalriZa.Services
{
    public class IndexingService : IIndexingService
    {
        /// <summary>
        /// Pairs a listener with the handle returned by RegisterForUpdates, so UnRegisterForUpdate
        /// can find and remove it later.
        /// </summary>
        private class CallbackInfo
        {
            public Action CallbackAction { get; set; }
            public int Handle { get; set; }
        }
        /// <summary>
        /// Database file name, placed under the non-synced data root by the constructor.
        /// </summary>
        private const string IndexFileName = "filesystem.idx";
        /// <summary>
        /// Marker file name, checked directly under the indexed root; its presence forces a full
        /// reindex on the next Initialise.
        /// </summary>
        private const string MTPUpdate = "mtpupdate";
        /// <summary>
        /// Listener lists keyed by folder path, ignoring case. A folder's list fires when one of
        /// its direct children is refreshed, because every notifier looks up Path.GetDirectoryName
        /// of the changed path. Access is guarded by locking this dictionary.
        /// </summary>
        private Dictionary<string, List<CallbackInfo>> _callbacks = new Dictionary<string, List<CallbackInfo>>(StringComparer.CurrentCultureIgnoreCase);
        private IApplicationInfoService _applicationInfoService;
        private string _indexedRoot;
        private string _indexFilePath;
        /// <summary>
        /// Last handle issued. It is incremented before use, so the first handle is 1 and handles
        /// are not reused while the service lives.
        /// </summary>
        private int _maxCallBackHandle = 0;
        /// <summary>
        /// In-memory copy of the FILESYSTEM rows, with FilePath relative to _indexedRoot. Every
        /// method that opens the database does so while locking this list, so that lock also
        /// serialises writes to the index file.
        /// </summary>
        private List<BaseIndexed> _items = new List<BaseIndexed>();
        /// <summary>
        /// Maps each IndexedType to the indexer class to resolve. A type with no entry makes
        /// GetIndexerService throw.
        /// </summary>
        private Dictionary<IndexedType, Type> _services = new Dictionary<IndexedType, Type>();

        /// <summary>
        /// The indexed tree comes from SyncDataRoot, while the index database file goes under
        /// NonSyncedDataRoot.
        /// </summary>
        public IndexingService(IApplicationInfoService applicationInfoService)
        {
            _applicationInfoService = applicationInfoService;
            _indexedRoot = _applicationInfoService.SyncDataRoot;
            _indexFilePath = Path.Combine(_applicationInfoService.NonSyncedDataRoot, IndexFileName);
        }

        public int Version => 2;

        /// <summary>
        /// Incremented on every insert, replace or delete made by the update paths. Nothing here
        /// resets it.
        /// </summary>
        public int IndexedCount { get; set; }

        public string IndexedRoot => _indexedRoot;

        /// <summary>
        /// Reads the marker file on each access; Initialise deletes the marker once it has acted on
        /// it.
        /// </summary>
        public bool ReIndexRequired => File.Exists(Path.Combine(_indexedRoot, MTPUpdate));

        /// <summary>
        /// Matches the path ignoring case and returns the spelling stored in the index. For
        /// example, "data/a.CSV" returns "Data/a.csv" when that entry exists. Returns null when
        /// nothing matches.
        /// </summary>
        public string GetCaseSensitiveFile(string indexedRelativePath)
        {
            lock (_items)
            {
                var fileInfo = _items.Find(x => string.Compare(x.FilePath, indexedRelativePath, StringComparison.CurrentCultureIgnoreCase) == 0);
                return fileInfo?.FilePath;
            }
        }

        /// <summary>
        /// True for either a file or a folder entry; FileExists and FolderExists add the IsFolder
        /// filter.
        /// </summary>
        public bool Exists(string indexedRelativePath)
        {
            lock (_items)
            {
                return _items.Exists(x => string.Compare(x.FilePath, indexedRelativePath, StringComparison.CurrentCultureIgnoreCase) == 0);
            }
        }

        public bool FileExists(string indexedRelativePath)
        {
            lock (_items)
            {
                return _items.Exists(x => !x.IsFolder && string.Compare(x.FilePath, indexedRelativePath, StringComparison.CurrentCultureIgnoreCase) == 0);
            }
        }

        public bool FolderExists(string indexedRelativePath)
        {
            lock (_items)
            {
                return _items.Exists(x => x.IsFolder && string.Compare(x.FilePath, indexedRelativePath, StringComparison.CurrentCultureIgnoreCase) == 0);
            }
        }

        /// <summary>
        /// The indexed type is chosen from the path and from whether a directory exists at that
        /// spot on disk. A type with no registered indexer raises an exception from
        /// GetIndexerService instead of being skipped.
        /// </summary>
        public void AddPagesToDocument(string indexedRelativePath, PdfDocument document)
        {
            IBaseIndexedService service = GetIndexerService(indexedRelativePath, Directory.Exists(Path.Combine(_indexedRoot, indexedRelativePath)));
            if (service != null)
            {
                service.AddPagesToDocument(indexedRelativePath, document);
            }
        }

        /// <summary>
        /// lastSheetUsed is passed by reference so any change the indexer makes is visible to the
        /// caller.
        /// </summary>
        public void AddToExcel(string indexedRelativePath, ExcelFile excel, ref int lastSheetUsed)
        {
            IBaseIndexedService service = GetIndexerService(indexedRelativePath, Directory.Exists(Path.Combine(_indexedRoot, indexedRelativePath)));
            if (service != null)
            {
                service.AddToExcel(indexedRelativePath, excel, ref lastSheetUsed);
            }
        }

        /// <summary>
        /// Returns direct children by default. With recurse it returns every descendant, and
        /// includeSelf also adds the entry for the path itself.
        /// </summary>
        public List<BaseIndexed> GetIndexed(string indexedRelativePath, bool recurse = false, bool includeSelf = false)
        {
            return GetFilesAndFolders(indexedRelativePath, recurse, includeSelf);
        }

        /// <summary>
        /// Same selection as the untyped overload, keeping only entries of type T.
        /// </summary>
        public List<T> GetIndexed<T>(string indexedRelativePath, bool recurse = false, bool includeSelf = false) where T : BaseIndexed
        {
            return GetIndexed(indexedRelativePath, recurse, includeSelf).OfType<T>().ToList();
        }

        /// <summary>
        /// Enum values are tried in declaration order and the first match wins, so member order
        /// decides between overlapping patterns. UnknownFile is returned when nothing matches.
        /// </summary>
        public IndexedType GetIndexedType(string indexedRelativePath, bool isFolder)
        {
            lock (_services)
            {
                foreach (IndexedType indexedType in Enum.GetValues(typeof(IndexedType)))
                {
                    if (indexedType.GetInfo().IsMatch(indexedRelativePath, isFolder))
                    {
                        return indexedType;
                    }
                }
            }

            return IndexedType.UnknownFile;
        }

        /// <summary>
        /// Rebuilds the index when asked to, when the index file, the root or its Data folder is
        /// missing, or when loading fails; any rebuild then forces a full reindex. The remaining
        /// flags add example content and choose how deep the final scan goes.
        /// </summary>
        public void Initialise(bool createExampleData, bool createExampleReports = false, bool deleteCurrent = false, bool fullReindex = false)
        {
            // For example, a missing Data folder discards the index even when the index file
            // itself is intact.
            deleteCurrent = deleteCurrent || !File.Exists(_indexFilePath) || !Directory.Exists(_indexedRoot) || !Directory.Exists(Path.Combine(_indexedRoot, "Data"));
            if (!deleteCurrent)
            {
                try
                {
                    // Load adds nothing to _items until every row has deserialized, so a failure
                    // leaves the list unchanged.
                    Load();
                }
                catch(Exception ex) 
                { 
                    Galtadex.Mobile.LogHelper.Log(ex.ToString());
                    // A failed load is logged and handled like a missing index.
                    deleteCurrent = true;
                }
            }

            if (deleteCurrent)
            {
                File.Delete(_indexFilePath);
                lock (_items)
                {
                    // Clearing memory as well keeps the list in step with the empty table that
                    // Create makes.
                    _items.Clear();
                }
                Create();
                // The rebuilt table is empty, so every entry on disk has to be indexed again.
                fullReindex = true;
            }

            // The marker forces a full reindex and is then deleted, so the next start does not
            // repeat the full reindex.
            if(File.Exists(Path.Combine(_indexedRoot, MTPUpdate)))
            {
                fullReindex = true;
                File.Delete(Path.Combine(_indexedRoot, MTPUpdate));
            }

            // Build the folder structure
            Directory.CreateDirectory(_indexedRoot);
            // The standard folders are created after any rebuild, so they exist before examples
            // are unpacked and before the scan runs.
            Directory.CreateDirectory(Path.Combine(_indexedRoot, "Data"));
            Directory.CreateDirectory(Path.Combine(_indexedRoot, "Designs"));
            Directory.CreateDirectory(Path.Combine(_indexedRoot, "Collects"));
            Directory.CreateDirectory(Path.Combine(_indexedRoot, "Documents"));
            Directory.CreateDirectory(Path.Combine(_indexedRoot, "Batches"));
            Directory.CreateDirectory(Path.Combine(_indexedRoot, "Saved Reports"));

            if (createExampleData)
            {
                // Entries from Examples.zip are unpacked relative to the root. FileMode.Create
                // truncates any existing file with the same name.
                using (var inputStream = _applicationInfoService.GetBundleResource("Examples.zip"))
                {
                    using (var archive = ArchiveFactory.Open(inputStream))
                    {
                        var reader = archive.ExtractAllEntries();
                        while (reader.MoveToNextEntry())
                        {
                            if (reader.Entry.IsDirectory)
                            {
                                Directory.CreateDirectory(Path.Combine(_indexedRoot, reader.Entry.Key));
                            }
                            else
                            {
                                // The parent folder is created for each file because an archive
                                // need not list a directory entry before the files inside it.
                                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_indexedRoot, reader.Entry.Key)));
                                using (FileStream fileStream = new FileStream(Path.Combine(_indexedRoot, reader.Entry.Key), FileMode.Create))
                                {
                                    reader.WriteEntryTo(fileStream);
                                }
                            }
                        }
                    }
                }
            }

            if (createExampleReports)
            {
                // Report examples are unpacked under Designs instead of the root; an entry "x/y"
                // lands at Designs/x/y.
                using (var inputStream = _applicationInfoService.GetBundleResource("ReportExamples.zip"))
                {
                    using (var archive = ArchiveFactory.Open(inputStream))
                    {
                        var reader = archive.ExtractAllEntries();
                        while (reader.MoveToNextEntry())
                        {
                            if (reader.Entry.IsDirectory)
                            {
                                Directory.CreateDirectory(Path.Combine(_indexedRoot, "Designs", reader.Entry.Key));
                            }
                            else
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_indexedRoot, "Designs", reader.Entry.Key)));
                                using (FileStream fileStream = new FileStream(Path.Combine(_indexedRoot, "Designs", reader.Entry.Key), FileMode.Create))
                                {
                                    reader.WriteEntryTo(fileStream);
                                }
                            }
                        }
                    }
                }
            } 

            // A full reindex or freshly unpacked examples trigger a recursive scan of the whole
            // tree that reprocesses unchanged entries too. Otherwise only the root's direct
            // children are compared, plus a recursive scan of Designs when report examples were
            // added.
            if (fullReindex | createExampleData)
            {
                UpdateFolder("", true, true);
            }
            else
            {
                UpdateFolder("", false);
                if (createExampleReports)
                {
                    UpdateFolder("Designs", true);
                }
            }
        }

        public async Task OpenViewer(IPageModelCoreMethods coreMethods, string indexedRelativePath)
        {
            // Resolves the indexer in the same way as the export methods, then awaits its viewer.
            IBaseIndexedService service = GetIndexerService(indexedRelativePath, Directory.Exists(Path.Combine(_indexedRoot, indexedRelativePath)));
            if (service != null)
            {
                await service.OpenViewer(coreMethods, indexedRelativePath);
            }
        }

        /// <summary>
        /// Each call gets a new handle, even for the same action and path, so registering twice
        /// makes the callback fire twice.
        /// </summary>
        public int RegisterForUpdates(string indexedRelativePath, Action updated)
        {
            lock (_callbacks)
            {
                _maxCallBackHandle++;
                // The dictionary ignores case, so "Data" and "data" share one listener list.
                if (!_callbacks.TryGetValue(indexedRelativePath, out List<CallbackInfo> currentCallbacks))
                {
                    currentCallbacks = new List<CallbackInfo>();
                    _callbacks.Add(indexedRelativePath, currentCallbacks);
                }

                currentCallbacks.Add(new CallbackInfo { Handle = _maxCallBackHandle, CallbackAction = updated });

                return _maxCallBackHandle;
            }
        }

        /// <summary>
        /// Dictionary.Add throws if an indexer is already registered for the type.
        /// </summary>
        public void RegisterIndexer(IndexedType indexedType, Type indexer)
        {
            lock (_services)
            {
                _services.Add(indexedType, indexer);
            }
        }

        /// <summary>
        /// Finds the first folder list that holds the handle. If that list has only one entry, the
        /// whole key is dropped; otherwise only that handle's entries are removed. An unknown
        /// handle does nothing.
        /// </summary>
        public void UnRegisterForUpdate(int handle)
        {
            lock (_callbacks)
            {
                var callbacks = _callbacks.FirstOrDefault(x => x.Value.Any(y => y.Handle == handle));
                if (callbacks.Value != null)
                {
                    if (callbacks.Value.Count == 1)
                    {
                        _callbacks.Remove(callbacks.Key);
                    }
                    else
                    {
                        callbacks.Value.RemoveAll(x => x.Handle == handle);
                    }
                }
            }
        }

        /// <summary>
        /// Batch form: folders are processed before files in one transaction, with per-item
        /// notification turned off. Each enumerable is enumerated more than once, so it must yield
        /// the same paths each time.
        /// </summary>
        public void UpdateItems(IEnumerable<string> indexedRelativeFolderPaths, IEnumerable<string> indexedRelativeFilePaths, bool recurseFolders)
        {
            lock (_items)
            {
                using (SQLiteDatabaseConnection dbc = SQLite3.Open(_indexFilePath))
                {
                    dbc.RunInTransaction(dbt =>
                    {
                        foreach (string relativeFolderPath in indexedRelativeFolderPaths)
                        {
                            // recurseFolders applies to every folder in the batch.
                            UpdateFolderInternal(relativeFolderPath, recurseFolders, dbt, false);
                        }

                        foreach (string relativeFilePath in indexedRelativeFilePaths)
                        {
                            UpdateFileInternal(relativeFilePath, dbt, false);
                        }

                        // The parent folders of the folders (the root has none) and of the files
                        // are merged, and each of those listener sets is then notified once.
                        var paths = indexedRelativeFolderPaths.Where(x => !string.IsNullOrEmpty(x)).Select(x => Path.GetDirectoryName(x)).Union(indexedRelativeFilePaths.Select(x => Path.GetDirectoryName(x))).Distinct().ToList();

                        // Taken while _items is already locked, in the same order (_items, then
                        // _callbacks) that the internal update methods use.
                        lock (_callbacks)
                        {
                            foreach (var path in paths)
                            {
                                // Each path is already the parent folder, matching the listeners
                                // that UpdateFileInternal and UpdateFolderInternal notify.
                                if (!_callbacks.TryGetValue(path, out List<CallbackInfo> currentCallbacks))
                                {
                                    currentCallbacks = null;
                                }
                                if (currentCallbacks != null)
                                {
                                    foreach (var callback in currentCallbacks)
                                    {
                                        // Callbacks are queued on the UI thread instead of running
                                        // inside the lock and the transaction.
                                        Device.BeginInvokeOnMainThread(callback.CallbackAction);
                                    }
                                }
                            }
                        }  
                    });
                }
            }
        }

        /// <summary>
        /// Refreshes one file in its own transaction and notifies listeners on its parent folder.
        /// </summary>
        public void UpdateFile(string indexedRelativePath)
        {
            lock (_items)
            {
                using (SQLiteDatabaseConnection dbc = SQLite3.Open(_indexFilePath))
                {
                    dbc.RunInTransaction(dbt => 
                    { 
                        UpdateFileInternal(indexedRelativePath, dbt);
                    });
                }
            }
        }

        /// <summary>
        /// recurse descends into subfolders. reindexUnmodified treats every entry that is already
        /// indexed as modified, so indexers run even when timestamps match.
        /// </summary>
        public void UpdateFolder(string indexedRelativePath, bool recurse = false, bool reindexUnmodified = false)
        {
            lock (_items)
            {
                using (SQLiteDatabaseConnection dbc = SQLite3.Open(_indexFilePath))
                {
                    dbc.RunInTransaction(dbt => 
                    {
                        UpdateFolderInternal(indexedRelativePath, recurse, dbt, true, reindexUnmodified);
                    });
                }
            }
        }

        /// <summary>
        /// FILEPATH is the primary key with NOCASE collation, in line with the case-insensitive
        /// matching on _items. INSERT OR REPLACE of "Data/A.csv" therefore replaces a row stored as
        /// "data/a.csv".
        /// </summary>
        private void Create()
        {
            lock (_items)
            {
                using (SQLiteDatabaseConnection dbc = SQLite3.Open(_indexFilePath))
                {
                    dbc.RunInTransaction(dbt =>
                    {
                        dbc.Execute("CREATE TABLE FILESYSTEM (FILEPATH TEXT PRIMARY KEY COLLATE NOCASE, VALUE BLOB)");
                    });
                }
            }
        }

        /// <summary>
        /// With includeSelf, an entry equal to the path is kept. Any other entry needs a non-empty
        /// relative path that does not start with "." (for example one reached through "..").
        /// Because | binds tighter than &amp;&amp;, recurse only relaxes the separator test. For
        /// folder "Data", "Data/A/b.csv" gives "A/b.csv" and is kept only with recurse.
        /// </summary>
        private List<BaseIndexed> GetFilesAndFolders(string path, bool recurse = false, bool includeSelf = false)
        {
            var items = new List<BaseIndexed>();
            lock (_items)
            {
                foreach (var item in _items)
                {
                    if (includeSelf && string.Compare(item.FilePath, path, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        items.Add(item);
                    }
                    else
                    {
                        var relativePath = PathHelper.RelativePathTo(path, item.FilePath);
                        if (!string.IsNullOrEmpty(relativePath) && !relativePath.StartsWith(".", StringComparison.InvariantCulture) && !relativePath.Contains(Path.DirectorySeparatorChar) | recurse)
                        {
                            items.Add(item);
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Resolves a new instance on every call and sets its IndexedType to the matched type.
        /// GetIndexedType locks _services again, which is allowed because Monitor locks are
        /// re-entrant on the same thread.
        /// </summary>
        private IBaseIndexedService GetIndexerService(string fileName, bool isFolder)
        {
            lock (_services)
            {
                var type = GetIndexedType(fileName, isFolder);
                if (_services.TryGetValue(type, out Type service))
                {
                    var impl = FreshIOC.Container.Resolve(service) as IBaseIndexedService;
                    impl.IndexedType = type;
                    return impl;
                }

                // Reached when no indexer is registered for the type, including UnknownFile.
                throw new Exception(string.Format("Unable to locate indexing service for file type {0}", type.ToString()));
            }
        }

        /// <summary>
        /// Each VALUE is deserialized as BaseIndexed, and the entry's own FilePath is used; the
        /// FILEPATH column that is read is ignored. Rows are collected first and appended only at
        /// the end.
        /// </summary>
        private void Load()
        {
            lock (_items)
            {
                using (SQLiteDatabaseConnection dbc = SQLite3.Open(_indexFilePath))
                {
                    dbc.RunInTransaction(dbt =>
                    {
                        var indexedItems = new List<BaseIndexed>();
                        foreach (IReadOnlyList<IResultSetValue> result in dbc.Query("SELECT FILEPATH, VALUE FROM FILESYSTEM"))
                        {
                            indexedItems.Add(result[1].ToString().DeserializeObject<BaseIndexed>());
                        }
                        _items.AddRange(indexedItems);
                    });
                }
            }
        }

        /// <summary>
        /// Refreshes one entry. An existing file is rebuilt through its indexer and replaces both
        /// the in-memory entry and the row. A missing file has both removed. An indexer error is
        /// logged and leaves the previous entry as it was.
        /// </summary>
        private void UpdateFileInternal(string relativeFilePath, IDatabaseConnection dbt, bool informCallback = true)
        {
            if (File.Exists(Path.Combine(_indexedRoot, relativeFilePath)))
            {
                // See if we are allowed to change this folder
                IBaseIndexedService service = GetIndexerService(relativeFilePath, false);
                // An indexer flagged AffectsParentSubPaths first causes the file's parent folder
                // to be rescanned recursively, with every entry reprocessed, before the file
                // itself is refreshed.
                if (service.AffectsParentSubPaths)
                {
                    UpdateFolderInternal(Path.GetDirectoryName(relativeFilePath), true, dbt, informCallback, true);
                }
                if (service != null)
                {
                    try
                    {
                        var item = service.GetDetails(relativeFilePath);
                        // Any case variant is removed before adding, so the list keeps at most one
                        // entry per path, as the NOCASE key does in the table.
                        _items.RemoveAll(x => string.Compare(x.FilePath, relativeFilePath, StringComparison.CurrentCultureIgnoreCase) == 0);
                        _items.Add(item);
                        dbt.Execute("INSERT OR REPLACE INTO FILESYSTEM (FILEPATH, VALUE) VALUES (?, ?)", relativeFilePath, item.SerializeObject());
                        IndexedCount++;
                    }
                    catch (Exception ex)
                    {
                        Galtadex.Mobile.LogHelper.Log(ex.ToString());
                    }
                }
            }
            else
            {
                // File must have been deleted, removed stored version too (if too quick could be problems?)
                dbt.Execute("DELETE FROM FILESYSTEM WHERE FILEPATH = ?", relativeFilePath);
                // The row is deleted first, then the in-memory entry; both are counted once.
                _items.RemoveAll(x => string.Compare(x.FilePath, relativeFilePath, StringComparison.CurrentCultureIgnoreCase) == 0);
                IndexedCount++;
            }
            if (informCallback)
            {
                lock (_callbacks)
                {
                    // Listeners are keyed by parent folder. A top-level file such as "a.csv" has
                    // parent "", so listeners registered on the root receive it.
                    if (!_callbacks.TryGetValue(Path.GetDirectoryName(relativeFilePath), out List<CallbackInfo> currentCallbacks))
                    {
                        currentCallbacks = null;
                    }
                    if (currentCallbacks != null)
                    {
                        foreach (var callback in currentCallbacks)
                        {
                            Device.BeginInvokeOnMainThread(callback.CallbackAction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only an entry already in the index is flagged; an unknown path changes nothing. No
        /// listeners are notified.
        /// </summary>
        public void UpdateIsSynced(string indexedRelativePath)
        {
            lock (_items)
            {
                using (SQLiteDatabaseConnection dbc = SQLite3.Open(_indexFilePath))
                {
                    dbc.RunInTransaction(dbt =>
                    {
                        var indexedItem = _items.Find(x => string.Compare(x.FilePath, indexedRelativePath, StringComparison.CurrentCultureIgnoreCase) == 0);
                        if (indexedItem != null)
                        {
                            indexedItem.IsSynced = true;
                            // The row is keyed by the path as given; NOCASE matches the stored row
                            // whatever its case.
                            dbc.Execute("INSERT OR REPLACE INTO FILESYSTEM (FILEPATH, VALUE) VALUES (?, ?)", indexedRelativePath, indexedItem.SerializeObject());
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Compares the folder's indexed entries (itself and its direct children) with what is on
        /// disk, and sorts the differences into new, modified and deleted items. New items are
        /// added first, then deletions are applied, then modified items are refreshed. After that
        /// the method optionally descends into subfolders and notifies listeners on the folder's
        /// parent. All writes go through the caller's transaction.
        /// </summary>
        private void UpdateFolderInternal(string relativeFilePath, bool recurse, IDatabaseConnection dbt, bool informCallback = true, bool reindexUnmodified = false)
        {
            // Find recursive added files
            string fullFilePath = Path.Combine(_indexedRoot, relativeFilePath);
            var indexedItems = GetFilesAndFolders(relativeFilePath, false, true); //Get what files we have already indexed
            List<BasicFileInfo> existentFiles;
            if (Directory.Exists(fullFilePath))
            {
                existentFiles = FileSystemHelper.GetFilesAndFolders(fullFilePath);
                // The folder's own entry is added to the disk list so it is compared like its
                // children. Disk paths are absolute and are converted with RelativePathTo whenever
                // they are matched against the index.
                existentFiles.Add(new BasicFileInfo { FilePath = fullFilePath, IsFolder = true, FileModified = Directory.GetLastWriteTime(fullFilePath) });
            }
            else
            {
                // A missing folder gives an empty disk list, so the folder and all its indexed
                // children are classed as deleted.
                existentFiles = new List<BasicFileInfo>();
            }

            List<BasicFileInfo> newItems = new List<BasicFileInfo>();
            List<BasicFileInfo> modifiedItems = new List<BasicFileInfo>();
            List<BaseIndexed> deletedItems = new List<BaseIndexed>();

            foreach (var fileInfo in existentFiles)
            {
                var indexedItem = indexedItems.Find(x => string.Compare(x.FilePath, PathHelper.RelativePathTo(_indexedRoot, fileInfo.FilePath), StringComparison.CurrentCultureIgnoreCase) == 0);
                if (indexedItem == null)
                {
                    newItems.Add(fileInfo);
                }
                else if (indexedItem != null)
                {
                    // Timestamps are compared with IsAlmostEqual rather than exact equality.
                    // reindexUnmodified adds every matched item regardless of its timestamp.
                    if (!indexedItem.FileModified.IsAlmostEqual(fileInfo.FileModified) | reindexUnmodified)
                    {
                        modifiedItems.Add(fileInfo);
                    }
                }
            }

            foreach (var fileInfo in indexedItems)
            {
                // An indexed entry with no counterpart on disk is deleted. A vanished subfolder
                // also brings in all its indexed descendants, which this scan would not otherwise
                // reach.
                if (existentFiles.FindIndex(x => string.Compare(PathHelper.RelativePathTo(_indexedRoot, x.FilePath), fileInfo.FilePath, StringComparison.CurrentCultureIgnoreCase) == 0) == -1)
                {
                    deletedItems.Add(fileInfo);
                    // item no longer exists
                    if (fileInfo.IsFolder)
                    {
                        deletedItems.AddRange(GetFilesAndFolders(fileInfo.FilePath, true));
                    }
                }
            }

            foreach (var fileInfo in newItems)
            {
                var newItemRelativeFilePath = PathHelper.RelativePathTo(_indexedRoot, fileInfo.FilePath);
                IBaseIndexedService service = GetIndexerService(newItemRelativeFilePath, fileInfo.IsFolder);
                if (service != null)
                {
                    try
                    {
                        var item = service.GetDetails(newItemRelativeFilePath);
                        // Removal before adding covers a case variant of the path that is already
                        // in the list.
                        _items.RemoveAll(x => string.Compare(x.FilePath, newItemRelativeFilePath, StringComparison.CurrentCultureIgnoreCase) == 0);
                        _items.Add(item);
                        dbt.Execute("INSERT OR REPLACE INTO FILESYSTEM (FILEPATH, VALUE) VALUES (?, ?)", newItemRelativeFilePath, item.SerializeObject());
                        IndexedCount++;
                    }
                    catch (Exception ex)
                    {
                        Galtadex.Mobile.LogHelper.Log(ex.ToString());
                    }
                }
            }

            foreach (var deletedItem in deletedItems)
            {
                dbt.Execute("DELETE FROM FILESYSTEM WHERE FILEPATH = ?", deletedItem.FilePath);
                _items.RemoveAll(x => string.Compare(x.FilePath, deletedItem.FilePath, StringComparison.CurrentCultureIgnoreCase) == 0);
                IndexedCount++;

                if(deletedItem.IsFolder )
                {
                    // Also clears the folder's subtree by prefix plus separator. Folder "Data/Old"
                    // removes "Data/Old/x.csv" and "Data/Old/A/y.csv" but not "Data/Older".
                    dbt.Execute("DELETE FROM FILESYSTEM WHERE FILEPATH LIKE ?", deletedItem.FilePath + Path.DirectorySeparatorChar + "%");
                    _items.RemoveAll(x => x.FilePath.StartsWith(deletedItem.FilePath + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase));
                    IndexedCount++;
                }
            }

            // The list is worked as a queue because an indexer flagged AffectsSubPaths appends
            // every indexed descendant of its path. Those descendants are then refreshed in the
            // same loop, even if they are unchanged on disk.
            while(modifiedItems.Count > 0)
            {
                var fileInfo = modifiedItems[0];
                var modifiedItemRelativeFilePath = PathHelper.RelativePathTo(_indexedRoot, fileInfo.FilePath);
                IBaseIndexedService service = GetIndexerService(modifiedItemRelativeFilePath, fileInfo.IsFolder);
                if (service != null)
                {
                    try
                    {
                        if(service.AffectsSubPaths)
                        {
                            // Descendants keep their indexed FileModified and are rebuilt with
                            // absolute paths, so they take the same path through the loop.
                            modifiedItems.AddRange(GetFilesAndFolders(modifiedItemRelativeFilePath, true).Where(x => x.FilePath != modifiedItemRelativeFilePath).Select(x => new BasicFileInfo { FileModified = x.FileModified, FilePath = Path.Combine(_indexedRoot, x.FilePath), IsFolder = x.IsFolder }));
                        }
                        var indexedItem = service.GetDetails(modifiedItemRelativeFilePath);
                        // The previous entry is looked up before it is removed. IsSynced survives
                        // only if that entry was synced and is either a folder or has the same
                        // timestamp. A synced file whose time moved, or an item with no previous
                        // entry, becomes unsynced.
                        var indexedCurrentVersion = _items.Find(x => string.Compare(x.FilePath, indexedItem.FilePath, StringComparison.CurrentCultureIgnoreCase) == 0);
                        // If the folder is synced, that doesnt mean all the content in the folder is, so see if we need to show it as modified

                        indexedItem.IsSynced = (indexedCurrentVersion != null && indexedCurrentVersion.IsSynced) && (indexedCurrentVersion.IsFolder || indexedCurrentVersion.FileModified.IsAlmostEqual(indexedItem.FileModified));
                        _items.RemoveAll(x => string.Compare(x.FilePath, modifiedItemRelativeFilePath, StringComparison.CurrentCultureIgnoreCase) == 0);
                        _items.Add(indexedItem);
                        dbt.Execute("INSERT OR REPLACE INTO FILESYSTEM (FILEPATH, VALUE) VALUES (?, ?)", modifiedItemRelativeFilePath, indexedItem.SerializeObject());
                        IndexedCount++;
                    }
                    catch (Exception ex)
                    {
                        Galtadex.Mobile.LogHelper.Log(ex.ToString());
                    }
                }
                // The head item is removed after it is processed, including after a logged
                // failure, so an item that throws does not stall the queue.
                modifiedItems.RemoveAt(0);
            }

            // Descends into each subfolder found on disk, skipping the folder's own entry, with
            // the same flags and transaction. Deleted subfolders are not on the disk list, so they
            // are not visited.
            if (recurse)
            {
                // Descend to other directories
                foreach (var item in existentFiles)
                {
                    if (item.IsFolder && string.Compare(item.FilePath, fullFilePath, StringComparison.CurrentCultureIgnoreCase) != 0)
                    {
                        UpdateFolderInternal(PathHelper.RelativePathTo(_indexedRoot, item.FilePath), recurse, dbt, informCallback, reindexUnmodified);
                    }
                }
            }
            // Notifies listeners on the parent folder. This is skipped for the root, which has no
            // parent. It runs at every level of the recursion, so one deep scan can queue many
            // callbacks.
            if (informCallback && !string.IsNullOrEmpty(relativeFilePath))
            {
                lock (_callbacks)
                {
                    if (!_callbacks.TryGetValue(Path.GetDirectoryName(relativeFilePath), out List<CallbackInfo> currentCallbacks))
                    {
                        currentCallbacks = null;
                    }
                    if (currentCallbacks != null)
                    {
                        foreach (var callback in currentCallbacks)
                        {
                            Device.BeginInvokeOnMainThread(callback.CallbackAction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears IsSynced on every in-memory entry, then rewrites each row using one prepared
        /// statement. UPDATE only changes rows that already exist.
        /// </summary>
        public void ResetAllSynced()
        {
            lock (_items)
            {
                using (SQLiteDatabaseConnection dbc = SQLite3.Open(_indexFilePath))
                {
                    dbc.RunInTransaction(dbt =>
                    {
                        _items.ForEach(x => x.IsSynced = false);
                        IStatement statement = dbt.PrepareStatement("UPDATE FILESYSTEM SET VALUE = ? WHERE FILEPATH = ?");
                        foreach (var item in _items)
                        {
                            statement.Execute(item.SerializeObject(), item.FilePath);
                        }
                    });
                }
            }
        }
    }
}
