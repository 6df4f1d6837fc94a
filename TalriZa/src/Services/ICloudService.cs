/*
 * Front for cloud sync over registered providers: registration, the active provider's description,
 * actions and status, its scan, sync, cancel and load calls, and when the last sync ended.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TalriZa.Services
{
    public interface ICloudService
    {
        event EventHandler<EventArgs> SyncStatusChanged;

        bool Active { get; }
        ObservableCollection<ICloudAction> CloudActions { get; }
        String Description { get; }
        DateTime LastSyncTime { get; }
        bool Syncing { get; }

        Task CancelSync();
        List<ICloudProvider> GetProviders();
        void Register(ICloudProvider provider);
        Task<bool> ScanForChanges();
        Task Sync();
        Task Load();
    }
}
