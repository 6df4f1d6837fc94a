using Google.Apis.Drive.v3.Data;
using Google.Apis.Drive.v3;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TalriZa.Services
{
    /// <summary>
    /// The app's cloud sync: the registered providers, of which the one named in the settings is
    /// active. Scanning, syncing, cancelling and loading go to the active provider; with none
    /// active they do nothing. Its pending actions are kept by the provider in its own store.
    /// </summary>
    public class CloudService : ICloudService
    {
        private static readonly ObservableCollection<ICloudAction> NoActions = new ObservableCollection<ICloudAction>();
        private readonly ISettingsService _settingsService;
        private readonly List<ICloudProvider> _providers = new List<ICloudProvider>();

        public CloudService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public event EventHandler<EventArgs> SyncStatusChanged;

        private ICloudProvider ActiveProvider => _providers.Find(x => x.GetType().Name == _settingsService.CloudProvider);

        public bool Active => ActiveProvider != null;

        public ObservableCollection<ICloudAction> CloudActions => ActiveProvider?.CloudActions ?? NoActions;

        public string Description => ActiveProvider?.Description ?? "";

        /// <summary>
        /// When the last sync ended; DateTime.MinValue until the first one.
        /// </summary>
        public DateTime LastSyncTime { get; private set; } = DateTime.MinValue;

        public bool Syncing => ActiveProvider?.Syncing ?? false;

        public Task CancelSync()
        {
            return ActiveProvider?.CancelSync() ?? Task.CompletedTask;
        }

        public List<ICloudProvider> GetProviders()
        {
            return new List<ICloudProvider>(_providers);
        }

        public void Register(ICloudProvider provider)
        {
            _providers.Add(provider);
            provider.SyncStatusChanged += (sender, e) => SyncStatusChanged?.Invoke(this, e);
        }

        public async Task<bool> ScanForChanges()
        {
            var provider = ActiveProvider;
            return provider != null && await provider.ScanForChanges();
        }

        public async Task Sync()
        {
            var provider = ActiveProvider;
            if (provider == null)
                return;

            await provider.Sync();
            LastSyncTime = DateTime.Now;
        }

        public Task Load()
        {
            return ActiveProvider?.Load() ?? Task.CompletedTask;
        }
    }
}
