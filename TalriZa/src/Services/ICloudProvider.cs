/*
 * One cloud back end. It authenticates, lists cloud and local files and those updated on each
 * side, scans for changes, syncs and cancels, transfers single files with progress callbacks,
 * deletes on either side, and records cloud files through a database connection passed in.
 */
using System;
using System.Collections.Generic;
using SQLitePCL.pretty;
using TalriZa.MVVM;
using System.Threading.Tasks;

namespace TalriZa.Services
{

    public interface ICloudProvider
    {
        /// <summary>
        /// CloudService re-raises this event with itself as the sender.
        /// </summary>
        event EventHandler<EventArgs> SyncStatusChanged;

        /// <summary>
        /// CloudService hands this list out as its CloudActions while this provider is the active
        /// one.
        /// </summary>
        ObservableCollectionFast<ICloudAction> CloudActions { get; }
        List<ICloudFileInfo> CloudFiles { get; }
        String Description { get; }
        List<ICloudFileInfo> LocalFiles { get; }
        string LocalPath { get; }
        bool Syncing { get; }
        bool Checking { get; }
        List<ICloudFileInfo> UpdatedCloudFiles { get; }
        List<ICloudFileInfo> UpdatedLocalFiles { get; }
        bool EnabledForCheckAndSync { get; set; }

        Task Load(bool forceCreate = false);

        Task Authenticate(bool reset = false);
        Task CancelSync();
        bool DeleteCloud(ICloudFileInfo localInfo);
        bool DeleteLocal(ICloudFileInfo cloudInfo);
        Task<bool> ScanForChanges();
        Task Sync();

        ICloudFileInfo TransferFromCloudToLocal(ICloudFileInfo cloudInfo, Action<int> progressCallback);
        ICloudFileInfo TransferFromLocalToCloud(ICloudFileInfo localInfo, Action<int> progressCallback);

        void AddCloudFile(IDatabaseConnection dbt, ICloudFileInfo info);
        void UpdateCloudFile(IDatabaseConnection dbt, ICloudFileInfo oldInfo, ICloudFileInfo newInfo);
        void RemoveCloudFile(IDatabaseConnection dbt, ICloudFileInfo info);

        void UpdateLocalFile(ICloudFileInfo info);
    }
}
