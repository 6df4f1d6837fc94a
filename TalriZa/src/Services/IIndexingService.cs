/*
 * Index of the app's files and folders under IndexedRoot. It answers existence and type questions,
 * lists indexed items by path with optional recursion, updates entries for files and folders,
 * tracks sync flags, registers indexers per type and notifies listeners of updates. It also adds
 * items to PDF or Excel output and opens viewers by path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalriZa.Model;
using Galtadex.Mobile;
using FlexCel.Core;
using PdfSharp.Pdf;

namespace TalriZa.Services
{
    public interface IIndexingService
    {
        string IndexedRoot { get; }
        int IndexedCount { get; }
        int Version { get; }
        bool ReIndexRequired { get; }

        string GetCaseSensitiveFile(string indexedRelativePath);
        bool Exists(string indexedRelativePath);
        bool FolderExists(string indexedRelativePath);
        bool FileExists(string indexedRelativePath);
        void AddPagesToDocument(string indexedRelativePath, PdfDocument document);
        void AddToExcel(string indexedRelativePath, ExcelFile excel, ref int lastSheetUsed);
        List<BaseIndexed> GetIndexed(string indexedRelativePath, bool recurse = false, bool includeSelf = false);
        List<T> GetIndexed<T>(string indexedRelativePath, bool recurse = false, bool includeSelf = false) where T : BaseIndexed;
        IndexedType GetIndexedType(string indexedRelativePath, bool isFolder);
        /// <summary>
        /// Flags choose whether example data and reports are created, the current index deleted,
        /// and a full reindex done; only the first has no default.
        /// </summary>
        void Initialise(bool createExampleData, bool createExampleReports = false, bool deleteCurrent = false, bool fullReindex = false);
        Task OpenViewer(IPageModelCoreMethods coreMethods, string indexedRelativePath);
        /// <summary>
        /// Returns a handle that UnRegisterForUpdate takes to stop the callback.
        /// </summary>
        int RegisterForUpdates(string indexedRelativePath, Action updated);
        /// <summary>
        /// Takes the indexer as a Type rather than an instance.
        /// </summary>
        void RegisterIndexer(IndexedType indexedType, Type indexer);
        void UnRegisterForUpdate(int handle);
        void UpdateItems(IEnumerable<string> indexedRelativeFolderPaths, IEnumerable<string> indexedRelativeFilePaths, bool recurseFolders);
        void UpdateFile(string indexedRelativePath);
        void UpdateFolder(string indexedRelativePath, bool recurse = false, bool reindexUnmodified = false);
        void UpdateIsSynced(string indexedRelativePath);
        void ResetAllSynced();
    }
}
