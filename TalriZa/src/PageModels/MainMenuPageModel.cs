/*
 * Page model for the main menu screen. It offers two menu entries (projects and library), a choice
 * panel that opens either the Bluetooth classic picker or the Bluetooth LE picker, per-gauge
 * commands, and a count of pending cloud actions. Opened does the start-up work in order: message
 * subscriptions, first-run prompts, file-system permission, index initialisation on a background
 * thread, cloud configuration, then a repeating cloud timer. Activated and Deactivated attach and
 * detach the handler that keeps the cloud action count current, and Closed removes the message
 * subscriptions. Incoming messages lead to NavigateTo, which rebuilds a stack of pages matching an
 * indexed path and then shows the deepest one.
 */
using System;
using TalriZa.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    public class MainMenuPageModel : FreshBasePageModel<MainMenuPageModelParameter>
    {
        /// <summary>
        /// Used as the exclusive upper bound of Random.Next in the constructor, so background file
        /// numbers run from 1 up to this value.
        /// </summary>
        private const int BackgroundImageCount = 9; // Needs to be kept up-to-date with the number of background images available.

        private IApplicationInfoService _applicationInfoService;
        private IBluetoothService _bluetoothService;
        private ICloudService _cloudService;
        private IFileOperationService _fileOperationService;
        private IGaugeService _gaugeService;
        private IIndexingService _indexingService;
        private IModelService _modelService;
        private ISettingsService _settingsService;

        /// <summary>
        /// Assigned only in StartCloudTimer, so it stays null until Opened has finished its
        /// start-up work without error.
        /// </summary>
        protected AsyncAwaitTimer _cloudTimer;

        private string _background;

        /// <summary>
        /// Only reveals the Classic-or-Five choice panel. The picker itself is opened by
        /// BluetoothClassicCommand or BluetoothFiveCommand, and both hide the panel again first.
        /// </summary>
        public IRelayCommand AddGaugeCommand
        {
            get
            {
                return AddAsyncCommand(async () => { IsClassicOrFiveVisible = true; },
                    () => IsProcessingInput,
                    nameof(AddGaugeCommand));
            }
        }

        public string Background
        {
            get => _background;
            set
            {
                // The static String.Equals accepts null on either side and skips the
                // PropertyChanged notification when the value is unchanged.
                if (String.Equals(_background, value))
                {
                    return;
                }

                _background = value; RaisePropertyChanged(nameof(Background));
            }
        }

        /// <summary>
        /// An empty string, not null, means there are no pending actions. UpdateCloudActionCount
        /// writes either a number or "".
        /// </summary>
        private string _cloudActionCount = "";
        public string CloudActionCount
        {
            get => _cloudActionCount;
            set
            {
                if (String.Equals(_cloudActionCount, value))
                {
                    return;
                }

                _cloudActionCount = value; RaisePropertyChanged(nameof(CloudActionCount));
            }
        }

        /// <summary>
        /// Read straight from the cloud service with no change notification wired here, so
        /// Activated raises PropertyChanged for it by hand each time the page becomes active.
        /// </summary>
        public bool CloudActive { get { return _cloudService.Active; } }

        public IRelayCommand BluetoothClassicCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                    {
                        IsClassicOrFiveVisible = false;
                        await _bluetoothService.ShowPicker(null);
                    },
                    () => IsProcessingInput,
                    nameof(BluetoothClassicCommand));
            }
        }

        private bool _isClassicOrFiveVisible;
        public bool IsClassicOrFiveVisible
        {
            get => _isClassicOrFiveVisible;
            set
            {
                if (_isClassicOrFiveVisible == value)
                {
                    return;
                }

                _isClassicOrFiveVisible = value;
                RaisePropertyChanged(nameof(IsClassicOrFiveVisible));
            }
        }

        public IRelayCommand CloseBluetoothCommand
        {
            get
            {
                // A plain synchronous command is enough because it only hides the choice panel.
                return AddCommand(() => { IsClassicOrFiveVisible = false; },
                    () => IsProcessingInput,
                    nameof(CloseBluetoothCommand));
            }
        }

        public IRelayCommand BluetoothFiveCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                    {
                        IsClassicOrFiveVisible = false;
                        await CoreMethods.PopupPageModel<BluetoothLEPickerPageModel,
                            BluetoothLEPickerPageModelParameter>(new BluetoothLEPickerPageModelParameter(null));
                    },
                    () => IsProcessingInput,
                    nameof(BluetoothFiveCommand));
            }
        }

        public IRelayCommand CloudInfoCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                    {
                        await CoreMethods.PushPageModel<CloudInfoPageModel, CloudInfoPageModelParameter>(
                            new CloudInfoPageModelParameter(), false, true);
                    },
                    () => IsProcessingInput,
                    nameof(CloudInfoCommand));
            }
        }

        public bool SupportsDisconnect { get { return _bluetoothService.SupportsDisconnect; } }

        /// <summary>
        /// Returns the gauge service's own collection, so bindings follow gauges connecting and
        /// disconnecting without any copy being kept here.
        /// </summary>
        public MVVM.ObservableCollectionFast<IGauge> ConnectedGauges { get { return _gaugeService.Gauges; } }

        public IRelayCommand<IGauge> DisconnectGaugeCommand
        {
            get
            {
                return AddCommand<IGauge>(gaugeitem =>
                    {
                        _bluetoothService.Disconnect(gaugeitem.BluetoothDevice);
                    },
                    gaugeitem => IsProcessingInput,
                    nameof(DisconnectGaugeCommand));
            }
        }

        public IRelayCommand<IGauge> DownloadBatchesFromGaugeCommand
        {
            get
            {
                return AddAsyncCommand<IGauge>(async gaugeitem =>
                    {
                        // The gauge is handed over through the shared file-operation service and
                        // not through the page parameter. It must be set before the modal is
                        // pushed.
                        _fileOperationService.Gauge = gaugeitem;
                        // Opens the projects page as a modal in its own navigation container, with
                        // a download action on the measurements section.
                        var navigationContainer = new FreshNavigationContainer<ProjectsPageModel, ProjectsPageModelParameter>(
                            FreshIOC.Container.Resolve<ProjectsPageModel>(), ColorHelper.GaltadexOrange,
                            new ProjectsPageModelParameter(FileAction.Download, ProjectSections.Measurements, null, false), "Download");
                        await CoreMethods.PushNewNavigationServiceModal(navigationContainer);
                    },
                    gaugeitem => IsProcessingInput,
                    nameof(DownloadBatchesFromGaugeCommand));
            }
        }

        public IRelayCommand<IGauge> LiveReadingsFromGaugeCommand
        {
            get
            {
                return AddAsyncCommand<IGauge>(async gaugeitem =>
                    {
                        // Same handover as the download command, except the projects page receives
                        // a create action instead of a download action.
                        _fileOperationService.Gauge = gaugeitem;
                        var navigationContainer = new FreshNavigationContainer<ProjectsPageModel, ProjectsPageModelParameter>(
                            FreshIOC.Container.Resolve<ProjectsPageModel>(), ColorHelper.GaltadexOrange,
                            new ProjectsPageModelParameter(FileAction.Create, ProjectSections.Measurements, null, false), "Create");
                        await CoreMethods.PushNewNavigationServiceModal(navigationContainer);
                    },
                    gaugeitem => IsProcessingInput,
                    nameof(LiveReadingsFromGaugeCommand));
            }
        }

        private ObservableCollection<MenuItem> _menuItems = new ObservableCollection<MenuItem>();
        public ObservableCollection<MenuItem> MenuItems
        {
            get => _menuItems;
            set
            {
                if (Equals(_menuItems, value))
                {
                    return;
                }

                _menuItems = value; RaisePropertyChanged(nameof(MenuItems));
            }
        }

        public enum MenuItemType
        {
            Projects, Library
        }
        /// <summary>
        /// Tag decides which page MenuItemSelectedCommand opens. Text and ImageSource are for
        /// display only.
        /// </summary>
        public class MenuItem
        {
            public string ImageSource { get; set; }
            public MenuItemType Tag { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// If the indexing service reports that a re-index is needed, it runs one on a worker
        /// thread under the busy indicator before navigating. Items with any Tag other than
        /// Projects or Library do nothing.
        /// </summary>
        public IRelayCommand<MenuItem> MenuItemSelectedCommand
        {
            get
            {
                return AddAsyncCommand<MenuItem>(async menuitem =>
                {
                    if (menuitem != null)
                    {
                        if (_indexingService.ReIndexRequired)
                        {
                            base.ShowBusy = true;
                            await Task.Run(delegate
                            {
                                _indexingService.Initialise(false, false, false, true);
                            });
                            base.ShowBusy = false;
                        }
                        switch (menuitem.Tag)
                        {
                            case MenuItemType.Projects:
                                await CoreMethods.PushPageModel<ProjectsPageModel, ProjectsPageModelParameter>(new ProjectsPageModelParameter(FileAction.None, ProjectSections.All, null, false), false, true);
                                break;
                            case MenuItemType.Library:
                                await CoreMethods.PushPageModel<TemplateSectionsPageModel, TemplateSectionsPageModelParameter>(new TemplateSectionsPageModelParameter(), false, true);
                                break;
                        }
                    }
                },
                menuitem => IsProcessingInput && menuitem != null, nameof(MenuItemSelectedCommand));
            }
        }

        private MenuItem _selectedMenuItem;
        /// <summary>
        /// Acts as a tap trigger rather than a lasting selection. The setter stores the item,
        /// notifies, runs MenuItemSelectedCommand, then clears the value back to null and notifies
        /// again. The list therefore shows nothing selected, and tapping the same entry again still
        /// changes the value and fires again.
        /// </summary>
        public MenuItem SelectedMenuItem
        {
            get
            {
                return _selectedMenuItem;
            }
            set
            {
                if (Equals(_selectedMenuItem, value))
                {
                    return;
                }
                _selectedMenuItem = value;
                RaisePropertyChanged(nameof(SelectedMenuItem));
                if (_selectedMenuItem != null)
                {
                    MenuItemSelectedCommand.Execute(value);
                }
                _selectedMenuItem = null;
                RaisePropertyChanged(nameof(SelectedMenuItem));
            }
        }

        public IRelayCommand SettingsCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                    {
                       await CoreMethods.PushPageModel<SettingsPageModel, SettingsPageModelParameter>(
                           new SettingsPageModelParameter(), false, true);
                    },
                    () => IsProcessingInput,
                    nameof(SettingsCommand));
            }
        }

        /// <summary>
        /// Stores the injected services, picks a random background and fills the menu with its two
        /// fixed entries.
        /// </summary>
        public MainMenuPageModel(
            IIndexingService indexingService,
            ICloudService cloudService,
            ISettingsService settingsService,
            IApplicationInfoService applicationInfoService,
            IGaugeService gaugeService,
            IBluetoothService bluetoothService,
            IFileOperationService fileOperationService,
            IModelService modelService)
        {
            _indexingService = indexingService;
            _cloudService = cloudService;
            _settingsService = settingsService;
            _applicationInfoService = applicationInfoService;
            _gaugeService = gaugeService;
            _bluetoothService = bluetoothService;
            _fileOperationService = fileOperationService;
            _modelService = modelService;

            // UI Init
            var random = new Random();
            // Random.Next(9) yields 0 to 8, so adding 1 gives names from background1.jpg to
            // background9.jpg.
            Background = string.Format("background{0}.jpg", random.Next(BackgroundImageCount) + 1);
            MenuItems.Add(new MenuItem { Text = AppResources.Projects, ImageSource = "projects.png", Tag = MenuItemType.Projects });
            MenuItems.Add(new MenuItem { Text = AppResources.Library, ImageSource = "library.png", Tag = MenuItemType.Library });
        }

        /// <summary>
        /// Runs each time the page becomes active. It resets the current path to the root,
        /// refreshes the pending-action count and subscribes to changes in the cloud action
        /// collection.
        /// </summary>
        protected async override Task Activated()
        {
            await base.Activated();

            _fileOperationService.CurrentPath = "";

            UpdateCloudActionCount();

            // CloudActions may be null. In that case no handler is attached, and
            // UpdateCloudActionCount has already reported an empty count.
            if (_cloudService.CloudActions != null)
            {
                _cloudService.CloudActions.CollectionChanged += CloudActions_CollectionChanged;
            }

            RaisePropertyChanged(nameof(CloudActive));
            // Give the main screen time to load before bringing up the coachmarks.
            await Task.Delay(500);
            if (_settingsService.ShowMainScreenHelp)
            {
                // The overlay call is not awaited. The flag is cleared straight away, so the guide
                // appears only on the first activation after the flag was set.
                CoreMethods.OverlayPageModel<MainMenuGuidePageModel, MainMenuGuidePageModelParameter>(
                    new MainMenuGuidePageModelParameter());
                _settingsService.ShowMainScreenHelp = false;
            }
        }

        private void CloudActions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateCloudActionCount();
        }

        /// <summary>
        /// Removes the two subscriptions made in Opened. The message names must match those used
        /// there.
        /// </summary>
        protected async override Task Closed()
        {
            await base.Closed();
            MessagingCenterHelper.Unsubscribe<OpenItemMessageParams>(this, "OpenItemMessage");
            MessagingCenterHelper.Unsubscribe<NavigationPathDetails>(this, "BuildProjectPathMessage");
        }

        /// <summary>
        /// Mirrors Activated by detaching the same handler, so repeated activations do not stack
        /// handlers. It also hides the Bluetooth choice panel.
        /// </summary>
        protected async override Task Deactivated()
        {
            if (_cloudService.CloudActions != null)
            {
                _cloudService.CloudActions.CollectionChanged -= CloudActions_CollectionChanged;
            }

            IsClassicOrFiveVisible = false;
            await base.Deactivated();
        }

        /// <summary>
        /// Start-up sequence. Each step waits for the previous one: index initialisation needs the
        /// permission result, and the cloud timer starts only after the cloud configuration has
        /// loaded.
        /// </summary>
        protected async override Task Opened()
        {
            await base.Opened();
            MessagingCenterHelper.Subscribe<NavigationPathDetails>(this, "BuildProjectPathMessage",
                HandleProjectNavigation, null);
            // An open-item message first navigates to the item's folder when this page is on top,
            // then opens a viewer for it (see OpenItem).
            MessagingCenterHelper.Subscribe<OpenItemMessageParams>(this, "OpenItemMessage",
                async (s, info) => await OpenItem(info.IndexedRelativePath), null);

            try
            {
                // The inner finally guarantees the busy indicator is cleared even if a step
                // throws. The outer catch then reports the error.
                ShowBusy = true;
                try
                {
                    bool createExampleData = false;
                    bool createExampleReports = false;
                    // On first run, all three screen guides are switched on and the user is asked
                    // about example data. The busy indicator is hidden while the alert is shown
                    // and restored afterwards, even if the alert throws.
                    if (_settingsService.FirstTimeRun)
                    {
                        _settingsService.ShowMainScreenHelp = true;
                        _settingsService.ShowBatchesScreenHelp = true;
                        _settingsService.ShowProjectsScreenHelp = true;

                        try
                        {
                            ShowBusy = false;
                            // One answer drives both example data and example reports.
                            createExampleReports = createExampleData = await CoreMethods.DisplayAlert(
                                AppResources.ExampleData,
                                AppResources.DoYouWantToCreateSomeExampleData,
                                AppResources.Yes, AppResources.No);
                        }
                        finally
                        {
                            ShowBusy = true;
                        }
                    }
                    else
                    {
                        // On later runs only the custom-reports flag can request example reports.
                        // createExampleData stays false.
                        createExampleReports = _settingsService.FirstTimeRunCustomReports;
                    }

                    // When permission is refused, Terminate is called, and index initialisation
                    // and cloud setup are skipped.
                    if (!(await _applicationInfoService.RequestFileSystemPermissions()))
                    {
                        _applicationInfoService.Terminate();
                    }
                    else
                    {
                        // Initialise runs on a thread-pool thread. Its fourth argument is true
                        // whenever the stored IndexingSystemVersion differs from the service's
                        // current Version.
                        await Task.Run(delegate
                        {
                            _indexingService.Initialise(createExampleData, createExampleReports, false,
                                _settingsService.IndexingSystemVersion != _indexingService.Version);
                        });

                        // Written only after Initialise returns without throwing. A failed run
                        // leaves the mismatch in place, so the next launch passes true again.
                        _settingsService.IndexingSystemVersion = _indexingService.Version;

                        // Legacy credentials can only be restored on first run. Otherwise, or when
                        // nothing was restored, the saved cloud configuration is loaded.
                        bool restoredSettings = await RestoreLegacyCloudSettings();
                        if (!restoredSettings)
                        {
                            await _cloudService.Load();
                        }

                        StartCloudTimer();
                    }
                }
                finally
                {
                    ShowBusy = false;
                }

                // These flags are cleared only when the whole block succeeds. If anything throws,
                // the catch skips them, and the first-run prompts come back on the next launch.
                if (_settingsService.FirstTimeRun)
                {
                    _settingsService.FirstTimeRun = false;
                }
                if (_settingsService.FirstTimeRunCustomReports)
                {
                    _settingsService.FirstTimeRunCustomReports = false;
                }
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
            }
        }

        /// <summary>
        /// Handler for the build-project-path message. It passes the path and the types to expand
        /// on to NavigateTo.
        /// </summary>
        private async void HandleProjectNavigation(object sender, NavigationPathDetails details)
        {
            await NavigateTo(details.IndexedRelaltivePath, details.ExpandTypes);
        }

        /// <summary>
        /// Splits the path on the platform separator and keeps only non-empty segments. A path that
        /// starts with "Data" and has at least two segments builds the project chain. One whose
        /// first segment is "Batches" builds the legacy chain. Anything else pushes nothing. Each
        /// page is pushed delayed from the previous page's CoreMethods, and ShowDelayed on the
        /// deepest page shows the stack. expandedTypes reaches only the deepest Batches page.
        /// </summary>
        private async Task NavigateTo(string indexedRelativePath, HashSet<IndexedType> expandedTypes = null)
        {
            var directories = indexedRelativePath.Split(new char[] {Path.DirectorySeparatorChar},
                StringSplitOptions.RemoveEmptyEntries);
            if (directories.Length <= 1 ||
                String.Compare(directories[0], "Data", StringComparison.OrdinalIgnoreCase) != 0)
            {
                // A lone "Data" segment also lands in this branch but fails the "Batches" test, so
                // nothing is pushed.
                if (directories.Length > 0 && (String.Compare(directories[0], "Batches",
                        StringComparison.OrdinalIgnoreCase) == 0))
                {
                    var page = await CoreMethods.PushPageModeDelayed<ProjectsPageModel, ProjectsPageModelParameter>(
                        new ProjectsPageModelParameter(FileAction.None, ProjectSections.All, null, false));
                    page = await page.CoreMethods.PushPageModeDelayed<LegacySectionsPageModel, LegacySectionsPageModelParameter>(
                        new LegacySectionsPageModelParameter(FileAction.None, null, false));

                    string relativePath = "";
                    // Legacy batches have no project in the model service, so a Project is built
                    // here on the indexed root. It is reused for every Batches page in this chain.
                    var legacyProject = new Project(_indexingService.IndexedRoot, "Batches", true);

                    // For "Batches" alone (1 segment) this root page is the deepest one, so it
                    // gets expandedTypes.
                    page = await page.CoreMethods.PushPageModeDelayed<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(legacyProject,
                        relativePath, FileAction.None, false,
                        directories.Length < 2 ? expandedTypes : null, null, false, ProjectSections.All));

                    // Example: "Batches/A/B" gives segments [Batches, A, B], so Batches pages for
                    // "A" and then "A/B" are pushed, and expandedTypes goes to "A/B" at i = 2.
                    for (int i = 1; i < directories.Length; i++)
                    {
                        // A separator is added only between segments, so relativePath never starts
                        // with one.
                        if (!String.IsNullOrEmpty(relativePath))
                        {
                            relativePath += Path.DirectorySeparatorChar;
                        }

                        relativePath += directories[i];

                        page = await page.CoreMethods.PushPageModeDelayed<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(legacyProject,
                            relativePath, FileAction.None, false,
                            i == directories.Length - 1 ? expandedTypes : null, null, false, ProjectSections.All));
                    }
                    page.CoreMethods.ShowDelayed(true);
                }
            }
            else
            {
                var page = await CoreMethods.PushPageModeDelayed<ProjectsPageModel, ProjectsPageModelParameter>(
                    new ProjectsPageModelParameter(FileAction.None, ProjectSections.All, null, false));
                // The second segment is the project name. If no project matches, only the projects
                // page is pushed and shown.
                var project = _modelService.GetProject(directories[1]);
                if (project != null)
                {
                    page = await page.CoreMethods.PushPageModeDelayed<ProjectSectionsPageModel, ProjectSectionsPageModelParameter>(
                        new ProjectSectionsPageModelParameter(project, FileAction.None, ProjectSections.All, null, false));

                    string relativePath = "";
                    // For "Data/P1" (2 segments) this root Batches page is the deepest one and
                    // gets expandedTypes.
                    page = await page.CoreMethods.PushPageModeDelayed<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(project,
                        relativePath, FileAction.None, false,
                        directories.Length < 3 ? expandedTypes : null, null, false, ProjectSections.All));

                    // Example: "Data/P1/A/B" gives [Data, P1, A, B], so Batches pages for "A" and
                    // then "A/B" are pushed, with expandedTypes on i = 3.
                    for (int i = 2; i < directories.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(relativePath))
                        {
                            relativePath += Path.DirectorySeparatorChar;
                        }

                        relativePath += directories[i];

                        page = await page.CoreMethods.PushPageModeDelayed<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(project,
                            relativePath, FileAction.None, false,
                            i == directories.Length - 1 ? expandedTypes : null, null, false, ProjectSections.All));
                    }
                }

                page.CoreMethods.ShowDelayed(true);
            }
        }

        /// <summary>
        /// Rebuilds the page stack to the item's folder only when this page is on top of
        /// navigation, and without types to expand. The viewer is opened in either case. Example:
        /// "Data/P1/A/file" navigates to "Data/P1/A".
        /// </summary>
        private async Task OpenItem(string indexedRelativePath)
        {
            if (IsAtNavigationTop)
            {
                string relativePath = Path.GetDirectoryName(indexedRelativePath);
                await NavigateTo(relativePath);
            }

            await _indexingService.OpenViewer(CoreMethods, indexedRelativePath);
        }

        /// <summary>
        /// Runs only on first run. It picks the provider matching the legacy provider enum and
        /// requires that provider's legacy credentials to be valid. It then records the provider's
        /// class name as the chosen provider, loads the provider and applies the credentials. It
        /// returns false in every other case, which makes Opened fall back to _cloudService.Load.
        /// </summary>
        private async Task<bool> RestoreLegacyCloudSettings()
        {
            bool restored = false;
            if (_settingsService.FirstTimeRun)
            {
                var providers = _cloudService.GetProviders();
                switch (_applicationInfoService.LegacyCloudProvider)
                {
                    case LegacyCloudProviders.Google:
                        var googleProvider = providers.FirstOrDefault(x => x is GoogleCloudProvider) as GoogleCloudProvider;
                        if (googleProvider != null && _applicationInfoService.LegacyGoogleCredentials.IsValid)
                        {
                            _settingsService.CloudProvider = nameof(GoogleCloudProvider);
                            await googleProvider.Load(true);
                            await googleProvider.UpdateGoogleCredentials(_applicationInfoService.LegacyGoogleCredentials);
                            restored = true;
                        }
                        break;
                    case LegacyCloudProviders.Ftp:
                        var ftpProvider = providers.FirstOrDefault(x => x is FtpCloudProvider) as FtpCloudProvider;
                        if (ftpProvider != null && _applicationInfoService.LegacyFtpCredentials.IsValid)
                        {
                            _settingsService.CloudProvider = nameof(FtpCloudProvider);
                            await ftpProvider.Load(true);
                            await ftpProvider.UpdateFtpCredentials(_applicationInfoService.LegacyFtpCredentials);
                            restored = true;
                        }
                        break;
                    case LegacyCloudProviders.DropBox:
                        var dropBoxProvider = providers.FirstOrDefault(x => x is DropBoxCloudProvider) as DropBoxCloudProvider;
                        if (dropBoxProvider != null && _applicationInfoService.LegacyDropBoxCredentials.IsValid)
                        {
                            _settingsService.CloudProvider = nameof(DropBoxCloudProvider);
                            await dropBoxProvider.Load(true);
                            await dropBoxProvider.UpdateDropBoxCredentials(_applicationInfoService.LegacyDropBoxCredentials);
                            restored = true;
                        }
                        break;
                }
            }
            return restored;
        }

        private void StartCloudTimer()
        {
            // Each tick scans for changes. If there are changes and CloudSyncMinutes is positive,
            // it syncs once more than that many minutes have passed since LastSyncTime. Example:
            // with 5 minutes, a last sync 6 minutes ago triggers Sync, while one 4 minutes ago
            // does not. A value of 0 or less turns automatic sync off.
            _cloudTimer = new AsyncAwaitTimer(async (o) =>
            {
                if (await _cloudService.ScanForChanges())
                {
                    if (_settingsService.CloudSyncMinutes > 0)
                    {
                        if ((DateTime.Now - _cloudService.LastSyncTime).TotalMinutes > _settingsService.CloudSyncMinutes)
                        {
                            await _cloudService.Sync();
                        }
                    }
                }
                else
                {
                    // With no changes found, the callback waits 30 seconds before returning.
                    await Task.Delay(30000);
                }
            }, null, 0, 1000, true);
        }

        /// <summary>
        /// Null-safe: a null collection counts as 0. Example: three pending actions give "3", while
        /// zero or null give "".
        /// </summary>
        private void UpdateCloudActionCount()
        {
            if ((_cloudService.CloudActions?.Count() ?? 0) > 0)
            {
                CloudActionCount = _cloudService.CloudActions.Count().ToString();
            }
            else
            {
                CloudActionCount = "";
            }
        }
    }
}
