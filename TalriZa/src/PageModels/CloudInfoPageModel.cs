/*
 * Shows the state of cloud synchronisation and lets the user start or pause it. While the page is
 * open, each pending ICloudAction from the cloud service is mirrored as a CloudActionItem in one
 * of two groups, split by ToCloud. The service's collection-changed events keep those groups in
 * step, its sync-status events refresh CanSync, CanPause and the two commands, and each action's
 * progress events update the matching item by Id. Opened subscribes to all of these and Closed
 * detaches them. A timer started in Opened repeatedly re-announces NextSyncTime so the countdown
 * text stays current, and Closed stops it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class CloudInfoPageModel : FreshBasePageModel<CloudInfoPageModelParameter>
    {
        #region Fields and Brushes

        private readonly ICloudService _cloudService;
        private readonly IIndexingService _indexingService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Created in Opened, then cancelled and awaited in Closed, so it exists only between those
        /// two calls.
        /// </summary>
        private AsyncAwaitTimer _timer;
        /// <summary>
        /// These two groups are the only entries Opened adds to CloudActions; actions going to the
        /// cloud land in _syncTo and the rest in _syncFrom.
        /// </summary>
        private readonly CloudActionGroupItem _syncFrom = new CloudActionGroupItem {GroupHeader = AppResources.FilesChangedOnCloud};
        private readonly CloudActionGroupItem _syncTo = new CloudActionGroupItem {GroupHeader = AppResources.FilesChangedOnDevice};
        private ObservableCollection<CloudActionGroupItem> _cloudActions = new ObservableCollection<CloudActionGroupItem>();
       

        #endregion Fields and Brushes

        #region Constructor

        public CloudInfoPageModel(ICloudService cloudService, IIndexingService indexingService, ISettingsService settingsService)
        {
            _cloudService = cloudService;
            _indexingService = indexingService;
            _settingsService = settingsService;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// CanPause and CanSync are always opposites, both read live from the service's Syncing
        /// flag; bindings learn of changes only through CloudService_SyncStatusChanged and Opened.
        /// </summary>
        public bool CanPause => _cloudService.Syncing;

        public bool CanSync => !_cloudService.Syncing;

        public ObservableCollection<CloudActionGroupItem> CloudActions
        {
            get
            {
                return _cloudActions;
            }
            set
            {
                if (Equals(_cloudActions, value)) return;
                _cloudActions = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Works out the time left as last sync plus the interval minus now, e.g. a last sync at
        /// 10:00 with a 15-minute interval, viewed at 10:05, gives a 10-minute span for
        /// TimeSpanInWords; an interval of zero or less gives an empty string.
        /// </summary>
        public string NextSyncTime
        {
            get
            {
                if (_settingsService.CloudSyncMinutes > 0)
                {
                    return String.Format(AppResources.NextSyncInX,
                                         (_cloudService.LastSyncTime + new TimeSpan(0, _settingsService.CloudSyncMinutes, 0) - DateTime.Now).TimeSpanInWords());
                }
                return "";
            }
        }

        /// <summary>
        /// Can run only while input is being processed and a sync is in progress; it asks the
        /// service to cancel the running sync.
        /// </summary>
        public IRelayCommand PauseSyncCommand => AddAsyncCommand(async () =>
        {
            await _cloudService.CancelSync();
        },
                                                                () => IsProcessingInput && CanPause);

        /// <summary>
        /// Enabled only when no sync is running, the mirror of PauseSyncCommand's condition.
        /// </summary>
        public IRelayCommand StartSyncCommand => AddAsyncCommand(async () =>
        {
            await _cloudService.Sync();
        },
                                                                () => IsProcessingInput && CanSync);

        /// <summary>
        /// Count 1 uses the singular resource; every other count, including zero, is formatted into
        /// the plural one.
        /// </summary>
        public string SyncFromRemaining
        {
            get
            {
                if (_syncFrom.Count == 1)
                    return AppResources.OneFileRemainingToSyncFromCloud;
                return String.Format(AppResources.XFilesRemainingToSyncFromCloud, _syncFrom.Count);
            }
        }

        public string SyncToRemaining
        {
            get
            {
                if (_syncTo.Count == 1)
                    return AppResources.OneFileRemainingToSyncToCloud;
                return String.Format(AppResources.XFilesRemainingToSyncToCloud, _syncTo.Count);
            }
        }

        public string Title => _cloudService.Description;

        #endregion Properties
        #region Methods

        /// <summary>
        /// Unsubscribes from the service first so no new items or handlers arrive while the
        /// existing items' progress handlers are detached. The timer is cancelled and awaited
        /// before base.Closed, so NextSyncTime is not raised after the page closes.
        /// </summary>
        protected override async Task Closed()
        {
            _cloudService.SyncStatusChanged -= CloudService_SyncStatusChanged;
            _cloudService.CloudActions.CollectionChanged -= CloudActions_CollectionChanged;
            foreach (CloudActionItem item in CloudActions.SelectMany(x => x))
            {
                item.Action.ProgressChanged -= Item_ProgressChanged;
            }
            _timer.Cancel();
            await _timer.WaitForCancel();
            await base.Closed();
        }

        /// <summary>
        /// The timer callback only raises NextSyncTime and returns a completed task.
        /// </summary>
        protected override async Task Opened()
        {
            await base.Opened();
            _timer = new AsyncAwaitTimer(_ =>
            {
                RaisePropertyChanged("NextSyncTime");
                return Task.FromResult(true);
            }, null, 0, 500, true);
            // Existing actions are loaded before CollectionChanged is subscribed, so later
            // additions arrive only through the event handler.
            foreach (ICloudAction action in _cloudService.CloudActions)
            {
                AddCloudAction(action);
            }

            // The groups are added after they are filled; _syncTo comes first, so it is listed
            // first.
            CloudActions.Add(_syncTo);
            CloudActions.Add(_syncFrom);
            _cloudService.CloudActions.CollectionChanged += CloudActions_CollectionChanged;
            _cloudService.SyncStatusChanged += CloudService_SyncStatusChanged;
            // Initial refresh, because none of these values has raised a change since the groups
            // were filled.
            RaisePropertyChanged("SyncToRemaining");
            RaisePropertyChanged("SyncFromRemaining");
            RaisePropertyChanged("CanSync");
            RaisePropertyChanged("CanPause");
            PauseSyncCommand.RaiseCanExecuteChanged();
            StartSyncCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Subscribes to the action's progress before building its item, so later progress changes
        /// reach Item_ProgressChanged. Modified is left empty when the timestamp has zero ticks,
        /// i.e. a default DateTime. The icon comes from the indexing service's type for the file
        /// name and folder flag. ToCloud decides which group receives the item.
        /// </summary>
        private void AddCloudAction(ICloudAction item)
        {
            item.ProgressChanged += Item_ProgressChanged;
            var toAdd = new CloudActionItem
            {
                Action = item,
                Id = item.Id,
                FileName = item.FileInfo.FileName,
                Modified = item.FileInfo.Modified.Ticks > 0 ? item.FileInfo.Modified.ToString(CultureInfo.CurrentCulture) : "",
                Icon = _indexingService.GetIndexedType(item.FileInfo.FileName, item.FileInfo.IsFolder).GetInfo().Icon,
                Progress = item.Progress
            };
            if (item.ToCloud)
                _syncTo.Add(toAdd);
            else
                _syncFrom.Add(toAdd);
        }

        /// <summary>
        /// Additions and removals arrive through NewItems and OldItems, and a Replace carries both,
        /// so it is handled as an add followed by a remove. A Reset carries neither, so both groups
        /// are rebuilt from the service's current list after every old item's progress handler is
        /// detached.
        /// </summary>
        private void CloudActions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ICloudAction item in e.NewItems)
                {
                    AddCloudAction(item);
                }
            }
            if (e.OldItems != null)
            {
                foreach (ICloudAction item in e.OldItems)
                {
                    RemoveCloudAction(item);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (CloudActionItem item in CloudActions.SelectMany(x => x))
                {
                    item.Action.ProgressChanged -= Item_ProgressChanged;
                }
                _syncTo.Clear();
                _syncFrom.Clear();
                foreach (ICloudAction item in _cloudService.CloudActions)
                {
                    AddCloudAction(item);
                }
            }
            // The counts are refreshed after any kind of change, since each branch above can alter
            // them.
            RaisePropertyChanged("SyncToRemaining");
            RaisePropertyChanged("SyncFromRemaining");
        }

        /// <summary>
        /// Re-announces the sync flags and re-evaluates both commands whenever the service reports
        /// a status change.
        /// </summary>
        private void CloudService_SyncStatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("CanSync");
            RaisePropertyChanged("CanPause");
            PauseSyncCommand.RaiseCanExecuteChanged();
            StartSyncCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Ignores senders that are not ICloudAction. Otherwise it copies progress onto the first
        /// item in either group with the same Id, and does nothing if none is found.
        /// </summary>
        private void Item_ProgressChanged(object sender, EventArgs e)
        {
            var action = sender as ICloudAction;
            if (action != null)
            {
                CloudActionItem item = CloudActions.SelectMany(x => x).FirstOrDefault(x => x.Id == action.Id);
                if (item != null)
                    item.Progress = action.Progress;
            }
        }

        /// <summary>
        /// Removes every item with the action's Id from the group chosen by ToCloud, after
        /// detaching its progress handler.
        /// </summary>
        private void RemoveCloudAction(ICloudAction item)
        {
            item.ProgressChanged -= Item_ProgressChanged;
            if (item.ToCloud)
                _syncTo.RemoveAll(x => x.Id == item.Id);
            else
                _syncFrom.RemoveAll(x => x.Id == item.Id);
        }

        #endregion Methods
        #region Structs or Classes

        /// <summary>
        /// A fast observable collection of items with a header, used as one group in CloudActions;
        /// the header raises a change only when it differs ordinally.
        /// </summary>
        public class CloudActionGroupItem : TalriZa.MVVM.ObservableCollectionFast<CloudActionItem>
        {
            #region Fields

            private string _groupHeader;

            #endregion Fields

            #region Properties

            public string GroupHeader
            {
                get
                {
                    return _groupHeader;
                }
                set
                {
                    if (string.Equals(_groupHeader, value, StringComparison.Ordinal)) return;
                    _groupHeader = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("GroupHeader"));
                }
            }

            #endregion Properties
        }

        /// <summary>
        /// Bindable view of one cloud action; each setter raises PropertyChanged only when the
        /// value actually changes.
        /// </summary>
        public class CloudActionItem : INotifyPropertyChanged
        {
            #region Fields

            private ICloudAction _action;
            private string _fileName;
            private string _icon;
            private int _id;
            private string _modified;
            private int _progress;

            #endregion Fields

            #region Properties

            public ICloudAction Action
            {
                get
                {
                    return _action;
                }
                set
                {
                    if (Equals(_action, value)) return;
                    _action = value;
                    OnPropertyChanged("Action");
                }
            }

            public string FileName
            {
                get
                {
                    return _fileName;
                }
                set
                {
                    if (string.Equals(_fileName, value, StringComparison.Ordinal)) return;
                    _fileName = value;
                    OnPropertyChanged("FileName");
                }
            }

            public string Icon
            {
                get
                {
                    return _icon;
                }
                set
                {
                    if (string.Equals(_icon, value, StringComparison.Ordinal)) return;
                    _icon = value;
                    OnPropertyChanged("Icon");
                }
            }

            public int Id
            {
                get
                {
                    return _id;
                }
                set
                {
                    if (_id == value) return;
                    _id = value;
                    OnPropertyChanged("Id");
                }
            }

            public string Modified
            {
                get
                {
                    return _modified;
                }
                set
                {
                    if (string.Equals(_modified, value, StringComparison.Ordinal)) return;
                    _modified = value;
                    OnPropertyChanged("Modified");
                }
            }

            public int Progress
            {
                get
                {
                    return _progress;
                }
                set
                {
                    if (_progress == value) return;
                    _progress = value;
                    OnPropertyChanged("Progress");
                }
            }

            #endregion Properties

            #region Events

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion Events

            #region Methods

            /// <summary>
            /// Copies the handler to a local before testing it, so a handler removed between the
            /// test and the call cannot cause a null call.
            /// </summary>
            public virtual void OnPropertyChanged(String propertyName)
            {
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion Methods
        }
        #endregion Structs or Classes
    }
    /// <summary>
    /// Carries no data; the page takes everything it needs from its injected services.
    /// </summary>
    public class CloudInfoPageModelParameter
    {
    }
}
