/*
 * Model store for projects, batches and messages. It gets, creates, renames and syncs them, maps
 * batch types to indexed types, descriptions and UI, and picks free batch names. GaugeMTG saves
 * downloaded batches with GetNextAvailableBatchName, then GetBatch, then SyncBatch.
 */
using System;
using TalriZa.Model;

namespace TalriZa.Services
{
    public interface IModelService
    {
        SystemUnits Units { get; }

        bool BatchCanRename(Batch batch, string name);
        bool BatchExists<T>(Project project, string projectRelativePath);
        bool MessageExists(Project project, string projectRelativePath);
        /// <summary>
        /// Flags default to All; GaugeMTG also passes All explicitly.
        /// </summary>
        T GetBatch<T>(Project project, string projectRelativePath, BatchSync.Flags flags = BatchSync.Flags.All) where T : Batch;
        Batch GetBatch(Project project, string projectRelativePath, BatchSync.Flags flags = BatchSync.Flags.All);
        Batch GetBatchAtFullPath(Project project, string fullPath, BatchSync.Flags flags = BatchSync.Flags.All);
        Message GetMessage(Project project, string projectRelativePath);
        string GetBatchDescription(Type batchType);
        IndexedType GetBatchIndexedType(Type batchType);
        IndexedType GetBatchIndexedType(string talriZaReportId);
        Type GetBatchType(IndexedType indexedType);
        BatchGui GetBatchGui(Type batchType);
        /// <summary>
        /// GaugeMTG joins the returned name to the project-relative path before passing it to
        /// GetBatch.
        /// </summary>
        string GetNextAvailableBatchName<T>(Project project, string projectRelativePath, string batchName);
        Project GetProjectFromIndexedFilePath(string indexedRelativePath);
        void GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(string indexedRelativePath, out Project project, out string projectRelativeBatchFilePath);
        Project GetProject(string name);
        Project GetProjectAtFullPath(string name, string fullPath);
        Project NewProject(string name);
        bool ProjectExists(string name);
        /// <summary>
        /// Pairs batch type T with its sync type V, an indexed type and its UI.
        /// </summary>
        void RegisterBatch<T, V>(IndexedType indexedType, BatchGui gui) where T : Batch where V : BatchSync;
        void RenameBatch(Batch batch, string name);
        void RenameProject(Project project, string name);
        void RenameMessage(Message note, string name);
        bool SyncBatch(Batch batch, BatchSync.Flags flags = BatchSync.Flags.All);
        bool SyncProject(Project project, bool canSave = true);
        bool SyncMessage(Message note);
        void Pause();
        void Resume();
    }
}
