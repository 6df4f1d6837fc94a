/*
 * Backs a popup of actions for one folder inside a project. It offers gauge actions (download
 * batches, live readings, connect, disconnect) and actions to create messages, folders and reports
 * or to import documents and files. Init stores the project and the folder path inside it, and
 * each command builds its paths from those two values and the indexing service root. The Supports
 * properties pick which actions apply by testing whether that path lies under "Documents" or
 * "Reports". Opened subscribes to the file-selected message and to changes in the gauge
 * collection, and Closed removes both.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Init must run before any command executes, because _project and _projectRelativePath stay
    /// null until then and most commands combine paths from them.
    /// </summary>
    public class GaugePopupPageModel : FreshBasePageModel<GaugePopupPageModelParameter>
    {
        private IBluetoothService _bluetoothService;
        private IFilePicker _filePicker;
        private IGaugeService _gaugeService;
        private IIndexingService _indexingService;
        private IModelService _modelService;
        private IFileOperationService _fileOperationService;
        /// <summary>
        /// Holds the HasConnectedGauges value from the last check, so HandleConnectedGauges can
        /// tell when the gauge list goes from empty to non-empty or back.
        /// </summary>
        private bool _previousConnectedGauge;
        private Project _project;
        private string _projectRelativePath;

        public GaugePopupPageModel(
            IGaugeService gaugeService,
            IBluetoothService bluetoothService,
            IModelService modelService,
            IFilePicker filePicker,
            IIndexingService indexingService,
            IFileOperationService fileOperationService)
        {
            _gaugeService = gaugeService;
            _bluetoothService = bluetoothService;
            _modelService = modelService;
            _filePicker = filePicker;
            _indexingService = indexingService;
            _fileOperationService = fileOperationService;
        }

        /// <summary>
        /// Exposes the gauge service's own collection, so the handler attached in Opened sees every
        /// change the service makes.
        /// </summary>
        public ObservableCollectionFast<IGauge> ConnectedGauges => _gaugeService.Gauges;

        /// <summary>
        /// Closes this popup before pushing the download modal; it can run only while
        /// IsProcessingInput is true, as with the other commands here.
        /// </summary>
        public IRelayCommand<IGauge> DownloadBatchesFromGaugeCommand => AddAsyncCommand<IGauge>(async gauge =>
        {
            await CoreMethods.PopPopup();
            var navigationContainer =
                new FreshNavigationContainer<GaugeBatchesPageModel, GaugeBatchesPageModelParameter>(
                    FreshIOC.Container.Resolve<GaugeBatchesPageModel>(),
                    ColorHelper.GaltadexOrange,
                    new GaugeBatchesPageModelParameter(
                        _project,
                        _projectRelativePath,
                        gauge,
                        false),
                    "Download");
            await CoreMethods.PushNewNavigationServiceModal(navigationContainer);
        }, gauge => IsProcessingInput);

        public bool SupportsDisconnect => _bluetoothService.SupportsDisconnect;

        /// <summary>
        /// Passes the gauge's Bluetooth device to the service; SupportsDisconnect reports whether
        /// the service supports disconnecting.
        /// </summary>
        public IRelayCommand<IGauge> DisconnectGaugeCommand => AddCommand<IGauge>(
            gaugeitem => { _bluetoothService.Disconnect(gaugeitem.BluetoothDevice); },
            gaugeitem => IsProcessingInput);

        /// <summary>
        /// Opens the Bluetooth type popup on top of this one without popping it first.
        /// </summary>
        public IRelayCommand GaugeConnectCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopupPageModel<BluetoothTypePopupPageModel, BluetoothTypePopupPageModelParameter>(
                new BluetoothTypePopupPageModelParameter(null));
        }, () => IsProcessingInput);

        /// <summary>
        /// Stays false inside Documents or Reports folders even when gauges are connected, because
        /// SupportsGauges gates it.
        /// </summary>
        public bool HasConnectedGauges => SupportsGauges && ConnectedGauges.Count > 0;

        public IRelayCommand ImportDocumentCommand => AddAsyncCommand(async () =>
        {
            // If the project's indexed path is "P" and the folder is "Documents/Site", this gives
            // "P/Documents/Site", relative to the indexed root.
            string projectRelativePath =
                Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);
            // Clears earlier browsing paths and roots the file browser at the current folder. This
            // popup is not popped here; the chosen file returns through "FileSelectedMessage" to
            // HandleSelectedFile, which copies it and then pops.
            _fileOperationService.Paths.Clear();
            _fileOperationService.PathRoot = projectRelativePath;
            _fileOperationService.CurrentPath = projectRelativePath;
            var navigationContainer =
                new FreshNavigationContainer<FilesPageModel, FilesPageModelParameter>(
                    FreshIOC.Container.Resolve<FilesPageModel>(),
                    ColorHelper.GaltadexOrange,
                    new FilesPageModelParameter(
                        "Documents",
                        FileAction.SelectFile,
                        true,
                        new HashSet<IndexedType>
                            {IndexedType.Folder, IndexedType.PdfFile},
                        new HashSet<IndexedType>
                            {IndexedType.Folder, IndexedType.PdfFile},
                        AppResources.Documentation,
                        "Documents"),
                    "SelectDocument");
            await CoreMethods.PushNewNavigationServiceModal(navigationContainer);
        }, () => IsProcessingInput);

        public IRelayCommand ImportFileCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPopup();
            // A null result ends the command with no alert.
            FileData file = await _filePicker.PickFile();
            if (file != null)
            {
                // The comparison ignores case, so an extension differing only in letter case from
                // the PDF or EDF extension still matches.
                if (string.Compare(Path.GetExtension(file.FileName),
                    IndexedType.PdfFile.GetInfo().Extension, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(Path.GetExtension(file.FileName),
                        IndexedType.EdfFile.GetInfo().Extension, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Joins the indexed root, the project's indexed path, the folder and the file
                    // name; UpdateFile then receives that path made relative to the root again.
                    string destinationFileName = Path.Combine(_indexingService.IndexedRoot,
                        _project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath,
                        file.FileName);
                    await _filePicker.SaveAndClose(destinationFileName, file);
                    _indexingService.UpdateFile(PathHelper.RelativePathTo(_indexingService.IndexedRoot,
                        destinationFileName));
                }
                else
                {
                    // Any other file is abandoned through the picker before the invalid-file alert
                    // is shown.
                    await _filePicker.AbandonAndClose(file);
                    await CoreMethods.DisplayAlert(AppResources.Error, AppResources.InvalidFile, AppResources.OK);
                }
            }
        }, () => IsProcessingInput);

        /// <summary>
        /// CanExecute needs a gauge with at least one supported live batch type, so the else branch
        /// below runs only for two or more types.
        /// </summary>
        public IRelayCommand<IGauge> LiveReadingsFromGaugeCommand => AddAsyncCommand<IGauge>(
            async gauge =>
            {
                await CoreMethods.PopPopup();
                IList<Type> batchTypes = gauge.GaugeType.SupportedLiveBatches;
                if (batchTypes.Count == 1)
                {
                    // With exactly one type, its BatchGui builds the navigation directly; if
                    // GetBatchGui returns null, nothing is shown.
                    BatchGui batchGui = _modelService.GetBatchGui(batchTypes[0]);
                    if (batchGui != null)
                    {
                        IFreshNavigationService navigationService =
                            batchGui.GetCreator(_project, _projectRelativePath, gauge);
                        await CoreMethods.PushNewNavigationServiceModal(navigationService);
                    }
                }
                else
                {
                    await CoreMethods.PopupPageModel<BatchTypePopupPageModel, BatchTypePopupPageModelParameter>(
                        new BatchTypePopupPageModelParameter(_project, _projectRelativePath, gauge, batchTypes, true));
                }
            }, gauge => IsProcessingInput && gauge != null && gauge.GaugeType.SupportedLiveBatches.Count > 0);

        public IRelayCommand NewMessageCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPopup();
            var navigationContainer =
                new FreshNavigationContainer<MessageDetailsPageModel, MessageDetailsPageModelParameter>(
                    FreshIOC.Container.Resolve<MessageDetailsPageModel>(),
                    ColorHelper.GaltadexOrange,
                    new MessageDetailsPageModelParameter(_project, _projectRelativePath),
                    "MessageDetails");
            await CoreMethods.PushNewNavigationServiceModal(navigationContainer);
        }, () => IsProcessingInput);

        /// <summary>
        /// Builds the same folder path as ImportDocumentCommand and hands it to the folder details
        /// page.
        /// </summary>
        public IRelayCommand NewFolderCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPopup();
            string projectRelativePath =
                Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);
            var navigationContainer =
                new FreshNavigationContainer<FolderDetailsPageModel, FolderDetailsPageModelParameter>(
                    FreshIOC.Container.Resolve<FolderDetailsPageModel>(),
                    ColorHelper.GaltadexOrange,
                    new FolderDetailsPageModelParameter(projectRelativePath),
                    "FolderDetails");
            await CoreMethods.PushNewNavigationServiceModal(navigationContainer);
        }, () => IsProcessingInput);

        /// <summary>
        /// Opens the template popup over this one without popping it first.
        /// </summary>
        public IRelayCommand NewReportCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopupPageModel<SelectReportTemplatePageModel, SelectReportTemplatePageModelParameter>(
                new SelectReportTemplatePageModelParameter(_project, _projectRelativePath));
        }, () => IsProcessingInput);

        /// <summary>
        /// -1 means no gauge is selected; Opened and HandleConnectedGauges set it to the last gauge
        /// in the collection.
        /// </summary>
        private int _selectedGaugeIndex = -1;

        public int SelectedGaugeIndex
        {
            get
            {
                return _selectedGaugeIndex;
            }
            set
            {
                // Returning early skips a property-change notification when the value is
                // unchanged.
                if (_selectedGaugeIndex == value)
                {
                    return;
                }

                _selectedGaugeIndex = value;
                RaisePropertyChanged(nameof(SelectedGaugeIndex));
            }
        }

        /// <summary>
        /// Appending a separator to both sides makes the prefix test match whole folder names:
        /// "Documents/Site/" matches "Documents/", but "DocumentsOld/" does not. A null path yields
        /// just the separator, matching neither, so gauges are supported.
        /// </summary>
        public bool SupportsGauges =>
            $"{_projectRelativePath}{Path.DirectorySeparatorChar}".StartsWith(
                $"{"Documents"}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase) == false &&
            $"{_projectRelativePath}{Path.DirectorySeparatorChar}".StartsWith(
                $"{"Reports"}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase) == false;

        /// <summary>
        /// Reports are offered everywhere except under Documents, including inside Reports itself.
        /// </summary>
        public bool SupportsReports =>
            $"{_projectRelativePath}{Path.DirectorySeparatorChar}".StartsWith(
                $"{"Documents"}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase) == false;

        /// <summary>
        /// Under Documents both this and SupportsImportFile are true; under Reports only
        /// SupportsImportFile is.
        /// </summary>
        public bool SupportsImportDocument =>
            $"{_projectRelativePath}{Path.DirectorySeparatorChar}".StartsWith(
                $"{"Documents"}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase);

        public bool SupportsImportFile =>
            $"{_projectRelativePath}{Path.DirectorySeparatorChar}".StartsWith(
                $"{"Reports"}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase) ||
            $"{_projectRelativePath}{Path.DirectorySeparatorChar}".StartsWith(
                $"{"Documents"}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Only stores the two values; nothing is subscribed until Opened.
        /// </summary>
        public override void Init(GaugePopupPageModelParameter parameter)
        {
            base.Init(parameter);
            _project = parameter.Project;
            _projectRelativePath = parameter.ProjectRelativePath;
        }

        protected override async Task Closed()
        {
            // Undoes both subscriptions made in Opened.
            MessagingCenterHelper.Unsubscribe<string>(this, "FileSelectedMessage");
            ConnectedGauges.CollectionChanged -= HandleConnectedGauges;
            await base.Closed();
        }

        protected override async Task Opened()
        {
            await base.Opened();
            MessagingCenterHelper.Subscribe<string>(this, "FileSelectedMessage", HandleSelectedFile);
            // Captured before the handler is attached, so the first change is compared with the
            // state at opening.
            _previousConnectedGauge = HasConnectedGauges;
            ConnectedGauges.CollectionChanged += HandleConnectedGauges;
            // Selects the last gauge in the collection when any exist; otherwise the index stays
            // as it was.
            if (ConnectedGauges.Count > 0)
                SelectedGaugeIndex = ConnectedGauges.Count - 1;
        }

        /// <summary>
        /// The message carries an indexed relative path; a null or empty one is ignored and the
        /// popup stays open.
        /// </summary>
        private async void HandleSelectedFile(object sender, string indexedRelativePath)
        {
            if (!string.IsNullOrEmpty(indexedRelativePath))
            {
                string projectRelativePath =
                    Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);
                // Copies the file into the current folder under its original file name, then
                // closes this popup.
                _fileOperationService.Copy(indexedRelativePath,
                    Path.Combine(projectRelativePath, Path.GetFileName(indexedRelativePath)));
                await CoreMethods.PopPopup();
            }
        }

        /// <summary>
        /// A change in whether any gauge is connected shows a new instance of this popup for the
        /// same folder; otherwise the last gauge becomes selected. Neither happens unless
        /// IsProcessingInput is true.
        /// </summary>
        private async void HandleConnectedGauges(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsProcessingInput)
            {
                if (_previousConnectedGauge != HasConnectedGauges)
                {
                    await CoreMethods.PopupPageModel<GaugePopupPageModel, GaugePopupPageModelParameter>(
                        new GaugePopupPageModelParameter(_project, _projectRelativePath));
                }
                else
                {
                    SelectedGaugeIndex = ConnectedGauges.Count - 1;
                }
            }

            // Updated on every event, even when input is not being processed, so the next
            // comparison uses the current state.
            _previousConnectedGauge = HasConnectedGauges;
            RaisePropertyChanged(nameof(HasConnectedGauges));
        }
    }

    /// <summary>
    /// Carries the project and the folder path inside it that Init copies into the page model.
    /// </summary>
    public class GaugePopupPageModelParameter
    {
        public GaugePopupPageModelParameter(Project project, string projectRelativePath)
        {
            Project = project;
            ProjectRelativePath = projectRelativePath;
        }

        public Project Project { get; }

        public string ProjectRelativePath { get; }
    }
}
