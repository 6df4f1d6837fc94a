/*
 * Backs a browsing screen that lists indexed files and folders under one project path, grouped by
 * type, and lets the user open, select, email, report on, delete, copy, move, rename and save
 * them. Init stores the navigation parameter, Activated reloads the list through GetBatches and
 * points the shared file operation service at this folder, and Opened subscribes to messages and
 * indexing updates that Closed later releases. Copy, move, save and file-pick flows push further
 * instances of this same page model in a FileAction mode, and those pages act on the paths and
 * settings held in the shared file operation service. BatchItem, BatchGroup and MaxLabels are the
 * row, group and label-slot types that GetBatches builds.
 */
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Services;
using Galtadex.Mobile;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;

namespace TalriZa.PageModels
{
    public class BatchesPageModel : FreshBasePageModel<BatchesPageModelParameter>
    {
        #region Fields
        /// <summary>
        /// Pending answer from the report outputs popup; AskReportOutputs creates it and the
        /// SelectedReportOutputsMessage handler completes it, and it is null whenever no question
        /// is waiting.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        private IApplicationInfoService _applicationInfoService;
        private IArchiveService _archiveService;
        private IExportService _exportService;
        private ICloudService _cloudService;
        private IEmailService _emailService;
        private IFileOperationService _fileOperationService;
        private IIndexingService _indexingService;
        private ISettingsService _settingsService;
        /// <summary>
        /// Handle returned by RegisterForUpdates in Opened and passed back to UnRegisterForUpdate
        /// in Closed.
        /// </summary>
        private int _indexingUpdateHandle;

        private IModelService _modelService;
        private FileAction _fileAction;
        private Project _project;
        private string _projectRelativePath;
        private IReportService _reportService;
        private IGaugeService _gaugeService;

        /// <summary>
        /// Types whose groups start expanded when GetBatches builds them; filled from the parameter
        /// in Init and replaced by HandleBatchDownload.
        /// </summary>
        private HashSet<IndexedType> _initialExpanded = new HashSet<IndexedType>();
        /// <summary>
        /// Only entries whose IndexedType is in this set are listed; Init fills it with every enum
        /// value when the parameter gives none, so no type is hidden by default.
        /// </summary>
        private HashSet<IndexedType> _filteredTypes = new HashSet<IndexedType>();
        private ObservableCollectionFast<BatchGroup> _batches = new ObservableCollectionFast<BatchGroup>();
        private BatchItem _selectedBatchItem;

        /// <summary>
        /// When true, Opened calls BuildNavigationHistory so the pages that lead to this folder are
        /// inserted below it on the stack.
        /// </summary>
        private bool _buildPathHistory;
        private ProjectSections _buildPathHistorySections;
        /// <summary>
        /// Forces every group open in GetBatches and is passed on to each page this one pushes.
        /// </summary>
        private bool _expandAll;

        /// <summary>
        /// Kept as text so it can be shown as a badge: empty when there are no cloud actions,
        /// otherwise the count.
        /// </summary>
        private string _cloudActionCount = "";

        #endregion // Fields

        #region Constructor     
        /// <summary>
        /// Receives every service through the constructor, so FreshIOC.Container.Resolve can build
        /// new instances for the copy, move and save pages.
        /// </summary>
        public BatchesPageModel(IIndexingService indexingService, IFileOperationService fileOperationService, IEmailService emailService,
            IApplicationInfoService applicationInfoService, IReportService reportService, IArchiveService archiveService, ICloudService cloudService,
            IModelService modelService, IExportService exportService, ISettingsService settingsService, IGaugeService gaugeService)
        {
            _indexingService = indexingService;
            _fileOperationService = fileOperationService;
            _emailService = emailService;
            _applicationInfoService = applicationInfoService;
            _reportService = reportService;
            _archiveService = archiveService;
            _cloudService = cloudService;
            _modelService = modelService;
            _exportService = exportService;
            _settingsService = settingsService;
            _gaugeService = gaugeService;
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// Grouped batches list
        /// </summary>
        public ObservableCollectionFast<BatchGroup> Batches
        {
            get { return _batches; }
            set
            {
                // Replacing the collection changes every value derived from the items, so each
                // dependent property and command is re-announced to the view.
                if (Equals(_batches, value)) return;
                _batches = value;
                RaisePropertyChanged(() => FlatBatches);
                RaisePropertyChanged(() => IsSelectable);
                RaisePropertyChanged(() => ClearSelectionCommand);
                RaisePropertyChanged(() => EmailCommand);
                RaisePropertyChanged(() => SelectAllCommand);
                RaisePropertyChanged(() => SelectCommand);
                RaisePropertyChanged(() => SingleItemSelectCommand);
                RaisePropertyChanged(() => SelectedBatches);
                RaisePropertyChanged(() => EmailDataCommand);
                RaisePropertyChanged(() => EmailExcelCommand);
                RaisePropertyChanged(() => EmailReportCommand);
                RaisePropertyChanged(() => GeneratePDFCommand);
                RaisePropertyChanged(() => SelectedCount);
                RaisePropertyChanged(() => HasSelected);
                RaisePropertyChanged(() => CopyCommand);
                RaisePropertyChanged(() => DeleteCommand);
                RaisePropertyChanged(() => MoveCommand);
                RaisePropertyChanged(() => RenameCommand);
                RaisePropertyChanged(() => SelectedItems);
                RaisePropertyChanged(() => Batches);
            }
        }

        /// <summary>
        /// BatchItemSelectedCommand
        /// </summary>
        public IRelayCommand<BatchItem> BatchItemSelectedCommand
        {
            get
            {
                // Handles a tap on a row: in selection mode it toggles the row, otherwise it opens
                // a folder as a new page, views a file, fills the save name, or returns the picked
                // file, depending on FileAction.
                return AddAsyncCommand(async (BatchItem batchitem) =>
                {
                    if (batchitem != null)
                    {
                        // The field is written directly because the SelectedBatchItem setter would
                        // execute this command again.
                        if (SelectedBatchItem != batchitem)
                        {
                            _selectedBatchItem = batchitem;
                            RaisePropertyChanged(() => SelectedBatchItem);
                        }

                        // IsSelectable is true while any row is checkable, so a tap then only
                        // toggles selection and ClearIfNoneSelected leaves selection mode once the
                        // last row is cleared.
                        if (IsSelectable)
                        {
                            batchitem.Selected = !batchitem.Selected;
                            ClearIfNoneSelected();
                        }
                        else
                        {
                            // A folder opens as another page of this model with a path relative to
                            // the project's indexed path, carrying the current file action, type
                            // filter and expand-all setting, so navigation inside a copy, move or
                            // save flow keeps its mode.
                            if (batchitem.IndexedType == IndexedType.Folder)
                            {
                                await CoreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(
                                        new BatchesPageModelParameter(_project, PathHelper.RelativePathTo(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), batchitem.IndexedRelativePath), FileAction, false, null, _filteredTypes, _expandAll, ProjectSections.All));
                            }
                            else
                            {
                                // None views the file, Save copies its name without extension into
                                // the save box, for example "Site A.pdf" becoming "Site A", and
                                // SelectFile sends the path and closes the modal; other actions do
                                // nothing for a file.
                                switch (FileAction)
                                {
                                    case FileAction.None:
                                        ShowBusy = true;
                                        await _indexingService.OpenViewer(CoreMethods, batchitem.IndexedRelativePath);
                                        ShowBusy = false;
                                        break;
                                    case FileAction.Save:
                                        SaveToFilename = Path.GetFileNameWithoutExtension(batchitem.IndexedRelativePath);
                                        break;
                                    case FileAction.SelectFile: 
                                        // The receiver gets the path as stored on the row,
                                        // relative to the indexed root.
                                        MessagingCenterHelper.Send<string>(this, "FileSelectedMessage", batchitem.IndexedRelativePath);
                                        await CoreMethods.PopModalNavigationService();
                                        break;
                                }
                            }

                        }

                        // The short pause lets the list show the tap before the highlight is
                        // cleared; setting null does not re-run the command because the setter
                        // only executes for a non-null item.
                        await Task.Delay(100);

                        SelectedBatchItem = null;
                    }
                }, (batchitem) =>
                {
                    // A null row is refused here as well as in the body.
                    return this.IsProcessingInput && batchitem != null;
                });
            }
        }

        /// <summary>
        /// CancelCopyMoveCommand
        /// </summary>
        public IRelayCommand CancelCopyMoveCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    await CoreMethods.PopModalNavigationService();
                }, () => this.IsProcessingInput);
            }
        }

        /// <summary>
        /// ClearSelectionCommand
        /// </summary>
        public IRelayCommand ClearSelectionCommand
        {
            get
            {
                return AddCommand(() =>
                {
                    IsSelectable = false;
                }, () => IsProcessingInput && IsSelectable && !HasFileAction);
            }
        }

        public string CloudActionCount
        {
            get { return _cloudActionCount; }
            set
            {
                // Ordinal comparison skips the change notice when the text is unchanged.
                if (string.Equals(_cloudActionCount, value, StringComparison.Ordinal)) return;
                
                    _cloudActionCount = value;
                    RaisePropertyChanged(() => CloudActionCount);
            }
        }

        public bool CloudActive
        {
            // Read from the service on each call, so it reflects the current state rather than a
            // copy.
            get { return _cloudService.Active; }
        }

        public IRelayCommand CloudInfoCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    await CoreMethods.PushPageModel<CloudInfoPageModel, CloudInfoPageModelParameter>(new CloudInfoPageModelParameter());
                }, () => this.IsProcessingInput);
            }
        }
        /// <summary>
        /// CopyCommand
        /// </summary>
        public IRelayCommand CopyCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    // The file operation service is shared with the copy and move pages, so its
                    // path list is rebuilt from the current selection each time.
                    _fileOperationService.Paths.Clear();
                    foreach (var batch in SelectedBatches)
                    {
                        if (batch.Selected)
                        {
                            _fileOperationService.Paths.Add(batch.IndexedRelativePath);
                        }
                    }

                    // PathRoot and CurrentPath both start at this folder; each copy-or-move page
                    // sets CurrentPath to its own folder in Activated, which makes the folder last
                    // shown the destination.
                    _fileOperationService.PathRoot = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);
                    _fileOperationService.CurrentPath = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);

                    // A fresh page model in Copy mode with path history enabled, so the modal
                    // opens at this folder with its parent pages already beneath it.
                    var copyPage = new FreshNavigationContainer<BatchesPageModel, BatchesPageModelParameter>(FreshIOC.Container.Resolve<BatchesPageModel>(), ColorHelper.GaltadexOrange,
                           new BatchesPageModelParameter(_project, _projectRelativePath, FileAction.Copy, true, null, null, false, ProjectSections.All), "CopyMove");

                    await CoreMethods.PushNewNavigationServiceModal(copyPage);
                    // Refreshes file-action and selection bindings once the modal push call has
                    // completed.
                    UpdateFileAction();
                    UpdateSelected();
                }, () => IsProcessingInput && HasSelected);
            }
        }

        /// <summary>
        /// CopyHereCommand
        /// </summary>
        public IRelayCommand CopyHereCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    // Copies the paths gathered by CopyCommand into the service's CurrentPath,
                    // then tells listening pages to leave selection mode before closing the modal.
                    await _fileOperationService.ExecuteAction(FileAction.Copy);
                    MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
                    await CoreMethods.PopModalNavigationService();
                }, () => IsProcessingInput);
            }
        }

        /// <summary>
        /// DeleteCommand
        /// </summary>
        public IRelayCommand DeleteCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    var selected = SelectedBatches;
                    bool delete;
                    // One item is named in the prompt; several are counted, for example "3 files".
                    if (selected.Count == 1)
                    {
                        delete = await CoreMethods.DisplayAlert(AppResources.Delete, string.Format(AppResources.XWillBeDeleted, selected[0].Text),
                        AppResources.Delete, AppResources.Cancel);
                    }
                    else
                    {
                        delete = await CoreMethods.DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteXFiles, selected.Count),
                        AppResources.Delete, AppResources.Cancel);
                    }
                    
                    if (delete)
                    {
                        _fileOperationService.Paths.Clear();
                        // Rows are unselected as their paths are collected; each change goes
                        // through BatchItem.Selected, which updates the page's selection state.
                        foreach (var batch in selected)
                        {
                            if (batch.Selected)
                            {
                                _fileOperationService.Paths.Add(batch.IndexedRelativePath);
                                batch.Selected = false;
                            }
                        }

                        // The finally block hides the busy indicator even if the delete or the
                        // reload throws.
                        ShowBusyDelayed = true;
                        try
                        {
                            await _fileOperationService.ExecuteAction(FileAction.Delete);
                            // Reloads from the index so removed entries disappear from the list.
                            await GetBatches();
                        }
                        finally
                        {
                            ShowBusyDelayed = false;
                        }
                        UpdateSelected();

                    }
                }, () => IsProcessingInput && HasSelected);
            }
        }

        /// <summary>
        /// DownloadBatchesCommand
        /// </summary>
        public IRelayCommand DownloadBatchesCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    // Only acts when the file operation service holds a gauge; otherwise the
                    // command finishes without doing anything.
                    if (_fileOperationService.Gauge != null)
                    {
                        await CoreMethods.PushPageModel<GaugeBatchesPageModel, GaugeBatchesPageModelParameter>(
                            new GaugeBatchesPageModelParameter(_project, _projectRelativePath, _fileOperationService.Gauge, true));
                    }
                }, () => IsProcessingInput);
            }
        }

        /// <summary>
        /// EmailCommand
        /// </summary>
        public IRelayCommand EmailCommand
        {
            get
            {
                return AddCommand(() =>
                {
                    // Attaches each selected file by its full path under the indexed root, then
                    // leaves selection mode; it can run only when email can be sent and every
                    // selected type is sendable.
                    _emailService.ShowDraft("", SelectedBatches.Select(x => Path.Combine(_indexingService.IndexedRoot, x.IndexedRelativePath)).ToArray());
                    ClearSelectionCommand.Execute(null);
                }, () => IsProcessingInput && _emailService.CanSend && SelectedBatches.All(x => x.IndexedType.GetInfo().IsSendable));
            }
        }

        /// <summary>
        /// EmailDataCommand
        /// </summary>
        public IRelayCommand EmailDataCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    // Archives the selected paths, taken relative to this folder, into one
                    // temporary file and opens an email draft with it attached, leaving selection
                    // mode first.
                    ShowBusy = true;
                    var temporaryArchiveFilename = Path.Combine(_applicationInfoService.TemporaryRoot, AppResources.TalriZaArchiveFile);
                    var path = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);

                    await _archiveService.GenerateArchive(path, SelectedBatches.Select(x => x.IndexedRelativePath), temporaryArchiveFilename);
                        
                    ShowBusy = false;
                    ClearSelectionCommand.Execute(null);
                    await _emailService.ShowDraft(AppResources.TalriZaArchive, new List<string>() { temporaryArchiveFilename });

                }, () => IsProcessingInput && _emailService.CanSend && 
                    SelectedBatches.All(x => x.IndexedType.GetInfo().IsArchiveable));
            }
        }

        /// <summary>
        /// EmailExcelCommand
        /// </summary>
        public IRelayCommand EmailExcelCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    ShowBusy = true;
                    // Same flow as EmailDataCommand but produces a spreadsheet export of the
                    // selected entries.
                    var temporaryArchiveFilename = Path.Combine(_applicationInfoService.TemporaryRoot, AppResources.TalriZaBatchesFile);
                    var path = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);

                    await _exportService.ExportToExcel(path, SelectedBatches.Select(x => x.IndexedRelativePath), temporaryArchiveFilename);

                    ShowBusy = false;
                    ClearSelectionCommand.Execute(null);
                    await _emailService.ShowDraft(AppResources.TalriZaBatches, new List<string>() { temporaryArchiveFilename });

                }, () => IsProcessingInput && _emailService.CanSend &&
                    SelectedBatches.All(x => x.IndexedType.GetInfo().IsArchiveable));
            }
        }

        /// <summary>
        /// EmailReportCommand
        /// </summary>
        public IRelayCommand EmailReportCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    ShowBusy = true;
                    var temporaryReportFilename = Path.Combine(_applicationInfoService.TemporaryRoot, AppResources.TalriZaReportFile);
                    var files = SelectedBatches.Select(x => x.IndexedRelativePath).ToList();
                    // The outputs the selected files could add decide whether the user is asked
                    // first; the busy indicator is hidden while the choice popup is open and shown
                    // again if the report goes ahead.
                    var availableReportOutputs = await _reportService.GetPossibleReportOutputs(files, null);
                    if (availableReportOutputs.FlagCount() > 0)
                    {
                        ShowBusy = false;
                    }

                    // Runs at once when there is nothing to choose; otherwise waits for the popup,
                    // and a false answer ends the command without a report or email.
                    bool run = availableReportOutputs.FlagCount() == 0 || await AskReportOutputs(availableReportOutputs);
                    if (run)
                    {
                        if (availableReportOutputs.FlagCount() > 0)
                        {
                            ShowBusy = true;
                        }
                        var newFilename = await _reportService.GenerateReport(files, temporaryReportFilename, null);

                        // When the report service returns a name, the temporary file is renamed to
                        // it in the same folder, for example a new name "Site A" giving "Site
                        // A.pdf", and any older file with that name is deleted first so the move
                        // can succeed.
                        if (!string.IsNullOrEmpty(newFilename))
                        {
                            File.Delete(Path.Combine(Path.GetDirectoryName(temporaryReportFilename), $"{newFilename}.pdf"));
                            File.Move(temporaryReportFilename, Path.Combine(Path.GetDirectoryName(temporaryReportFilename), $"{newFilename}.pdf"));
                            temporaryReportFilename = Path.Combine(Path.GetDirectoryName(temporaryReportFilename), $"{newFilename}.pdf");
                        }

                        ShowBusy = false;
                        ClearSelectionCommand.Execute(null);
                        await _emailService.ShowDraft(AppResources.TalriZaReport, new List<string>() { temporaryReportFilename });
                    }
                }, () => IsProcessingInput && _emailService.CanSend &&
                    SelectedBatches.All(x => x.IndexedType.GetInfo().IsReportable));
            }
        }

        /// <summary>
        /// FlatBatches
        /// </summary>
        public IReadOnlyList<BatchItem> FlatBatches
        {
            get { return Batches.SelectMany(x => x).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// GeneratePDFCommand
        /// </summary>
        public IRelayCommand GeneratePDFCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    ShowBusy = true;
                    // Builds the report into a fixed temporary PDF, then opens a save page so the
                    // user chooses where it is kept.
                    var temporaryReportFilename = Path.Combine(_applicationInfoService.TemporaryRoot, "Report.pdf");
                    var files = SelectedBatches.Select(x => x.IndexedRelativePath).ToList();
                    var availableReportOutputs = await _reportService.GetPossibleReportOutputs(files, null);
                    if (availableReportOutputs.FlagCount() > 0)
                    {
                        ShowBusy = false;
                    }

                    bool run = availableReportOutputs.FlagCount() == 0 || await AskReportOutputs(availableReportOutputs);
                    if (run)
                    {
                        if (availableReportOutputs.FlagCount() > 0)
                        {
                            ShowBusy = true;
                        }

                        var newFilename = await _reportService.GenerateReport(files, temporaryReportFilename, null);
                        ShowBusy = false;

                        // The save page reads its source path, name, extension and open-after-save
                        // flag from the shared file operation service, so these are all set before
                        // it is pushed.
                        _fileOperationService.Paths.Clear();
                        _fileOperationService.Paths.Add(temporaryReportFilename);
                        _fileOperationService.PathRoot = "";

                        string part;
                        Project proj;

                        // A dummy project saves into a "Saved Reports" folder under the indexed
                        // root, opened as its own dummy project at its top level; a real project
                        // saves into its "Reports" folder.
                        if (_project.IsDummy)
                        {
                            _fileOperationService.CurrentPath = Path.Combine(_indexingService.IndexedRoot, "Saved Reports");
                            proj = new Project(_indexingService.IndexedRoot, "Saved Reports", true);
                            part = "";
                        }
                        else
                        {
                            _fileOperationService.CurrentPath = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), "Reports");
                            proj = _project;
                            part = "Reports";
                        }

                        // SaveToFilename starts as the name the report service returned; the user
                        // can edit it on the save page.
                        _fileOperationService.SaveToDescription = AppResources.ReportName;
                        _fileOperationService.SaveToFilename = newFilename;
                        _fileOperationService.OpenAfterSave = true;
                        _fileOperationService.SaveToExtension = ".pdf";

                        // Path history is not built for this save page, so it opens alone in its
                        // modal without parent pages below it.
                        var savePage = new FreshNavigationContainer<BatchesPageModel, BatchesPageModelParameter>(FreshIOC.Container.Resolve<BatchesPageModel>(), ColorHelper.GaltadexOrange,
                            new BatchesPageModelParameter(proj, part, FileAction.Save, false, null, null, false, ProjectSections.All), "Save");

                        await CoreMethods.PushNewNavigationServiceModal(savePage);
                        UpdateFileAction();
                        UpdateSelected();
                    }

                }, () => IsProcessingInput && SelectedBatches.All(x => x.IndexedType.GetInfo().IsReportable));
            }
        }

        /// <summary>
        /// HasFileAction
        /// </summary>
        public bool HasFileAction
        {
            // True for the modes in which this page is part of a copy, move, save, download,
            // create or file-pick flow; false for None and any other value, which blocks selection
            // commands.
            get { return _fileAction == FileAction.Copy || _fileAction == FileAction.Move || _fileAction == FileAction.Save || _fileAction == FileAction.Download || _fileAction == FileAction.Create || _fileAction == FileAction.SelectFile; }
        }

        /// <summary>
        /// HasSelected
        /// </summary>
        public bool HasSelected
        {
            get { return SelectedCount > 0; }
        }

        /// <summary>
        /// IsCopying
        /// </summary>
        public bool IsCopying
        {
            get { return _fileAction == FileAction.Copy; }
        }

        /// <summary>
        /// IsDownloading
        /// </summary>
        public bool IsDownloading
        {
            get { return _fileAction == FileAction.Download; }
        }

        /// <summary>
        /// IsMoving
        /// </summary>
        public bool IsMoving
        {
            get { return _fileAction == FileAction.Move; }
        }

        /// <summary>
        /// IsNewBatch
        /// </summary>
        public bool IsNewBatch
        {
            get { return _fileAction == FileAction.Create; }
        }

        /// <summary>
        /// IsSaving
        /// </summary>
        public bool IsSaving
        {
            get { return _fileAction == FileAction.Save; }
        }

        public bool IsSelectable
        {
            get
            {
                // Derived from the rows rather than stored: the page is in selection mode while at
                // least one row is checkable.
                return FlatBatches.Where(x => x.IsCheckable).Any();
            }
            set
            {
                if (IsSelectable == value)
                {
                    return;
                }

                // Turning the mode on or off sets every row's checkable flag and clears every
                // selection; clearing goes through BatchItem.Selected, which calls back into this
                // page.
                FlatBatches.Iterate(x => { x.IsCheckable = value; x.Selected = false; });
                UpdateSelected();
                RaisePropertyChanged(() => ClearSelectionCommand);
                RaisePropertyChanged(() => EmailCommand);
                RaisePropertyChanged(() => SelectAllCommand);
                RaisePropertyChanged(() => SelectCommand);
                RaisePropertyChanged(() => SingleItemSelectCommand);
                RaisePropertyChanged(() => IsSelectable);
            }
        }

        /// <summary>
        /// LiveReadingsCommand
        /// </summary>
        public IRelayCommand LiveReadingsCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    if (_fileOperationService.Gauge != null)
                    {
                        // The gauge's supported live batch types decide the route.
                        var batches = _fileOperationService.Gauge.GaugeType.SupportedLiveBatches;
                        // With exactly one type its creator starts at once; with none or several
                        // the user picks from a popup.
                        if (batches.Count == 1)
                        {
                            BatchGui batchGui = _modelService.GetBatchGui(batches[0]);
                            if (batchGui != null)
                            {
                                await batchGui.AppendCreator(this, _project, _projectRelativePath, _fileOperationService.Gauge);
                            }
                        }
                        else
                        {
                            await CoreMethods.PopupPageModel<BatchTypePopupPageModel, BatchTypePopupPageModelParameter>(
                                new BatchTypePopupPageModelParameter(_project, _projectRelativePath, _fileOperationService.Gauge, batches, false));
                        }


                    }
                }, () => IsProcessingInput);
            }
        }

        /// <summary>
        /// MoveCommand
        /// </summary>
        public IRelayCommand MoveCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    _fileOperationService.Paths.Clear();
                    foreach (var batch in SelectedBatches)
                    {
                        if (batch.Selected)
                        {
                            _fileOperationService.Paths.Add(batch.IndexedRelativePath);
                        }
                    }

                    _fileOperationService.PathRoot = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);
                    _fileOperationService.CurrentPath = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);

                    var movePage = new FreshNavigationContainer<BatchesPageModel, BatchesPageModelParameter>(FreshIOC.Container.Resolve<BatchesPageModel>(), ColorHelper.GaltadexOrange,
                            new BatchesPageModelParameter(_project, _projectRelativePath, FileAction.Move, true, null, null, false, ProjectSections.All), "CopyMove");

                    await CoreMethods.PushNewNavigationServiceModal(movePage);
                    UpdateFileAction();
                    UpdateSelected();
                }, () => IsProcessingInput && HasSelected);
            }
        }

        /// <summary>
        /// MoveHereCommand
        /// </summary>
        public IRelayCommand MoveHereCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    await _fileOperationService.ExecuteAction(FileAction.Move);
                    MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
                    await CoreMethods.PopModalNavigationService();
                }, () => IsProcessingInput);
            }
        }

        /// <summary>
        /// NewCommand
        /// </summary>
        public IRelayCommand NewCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    await CoreMethods.PopupPageModel<GaugePopupPageModel, GaugePopupPageModelParameter>(
                        new GaugePopupPageModelParameter(_project, _projectRelativePath));
                }, () => IsProcessingInput);
            }
        }

        /// <summary>
        /// RenameCommand
        /// </summary>
        public IRelayCommand RenameCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    // Can run only when exactly one row is selected, so index zero is that row.
                    var batch = SelectedBatches[0];
                    var renamePage = new FreshNavigationContainer<RenameItemPageModel, RenameItemPageModelParameter>(FreshIOC.Container.Resolve<RenameItemPageModel>(), ColorHelper.GaltadexOrange,
                           new RenameItemPageModelParameter(batch.IndexedRelativePath), "Rename");

                    await CoreMethods.PushNewNavigationServiceModal(renamePage);
                    UpdateFileAction();
                    UpdateSelected();

                }, () => IsProcessingInput && SelectedCount == 1);
            }
        }

        /// <summary>
        /// SaveHereCommand
        /// </summary>
        public IRelayCommand SaveHereCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    var save = true;

                    // The service reports whether the target file already exists; the user must
                    // confirm before it is replaced.
                    if (_fileOperationService.SaveWillOverwrite)
                    {
                        save = await CoreMethods.DisplayAlert(AppResources.Overwrite, AppResources.OverwriteExistingFile,
                            AppResources.Yes, AppResources.No);
                    }

                    if (save)
                    {
                        await _fileOperationService.ExecuteAction(FileAction.Save);
                        // The full saved path, for example CurrentPath ".../Reports" plus name
                        // "Summary" and extension ".pdf" giving ".../Reports/Summary.pdf", is
                        // built after the save and sent once the modal is closed.
                        var openFileName = Path.Combine(_fileOperationService.CurrentPath, 
                            _fileOperationService.SaveToFilename + _fileOperationService.SaveToExtension);
                        await CoreMethods.PopModalNavigationService();
                        MessagingCenterHelper.Send(this, "FileSavedMessage", openFileName);

                        // Pages subscribed to OpenItemMessage leave selection mode when it
                        // arrives, and the item is opened only when the save was set up to open
                        // afterwards.
                        if (_fileOperationService.OpenAfterSave)
                        {
                            MessagingCenterHelper.Send(this, "OpenItemMessage", new OpenItemMessageParams(openFileName));
                        }
                    }

                }, () => IsProcessingInput && !SaveToFilenameInvalid).DependsOn(() => SaveToFilename);
            }
        }

        public string SaveToDescription
        {
            get { return _fileOperationService.SaveToDescription; }
        }

        public string SaveToFilename
        {
            get { return _fileOperationService.SaveToFilename; }
            set
            {
                // The name is stored in the file operation service, so this page and the save step
                // see the same value.
                if (string.Equals(SaveToFilename, value, StringComparison.Ordinal)) return;
                
                    _fileOperationService.SaveToFilename = value;
                    RaisePropertyChanged(() => SaveToFilenameInvalid);
                    RaisePropertyChanged(() => SaveHereCommand);
                    RaisePropertyChanged(() => SaveToFilename);
            }
        }

        public bool SaveToFilenameInvalid
        {
            get
            {
                // Trimmed before checking: an empty or blank name is invalid, and so is any name
                // that MakeValidFileName would change.
                var filename = SaveToFilename?.Trim();
                return string.IsNullOrEmpty(filename) || PathHelper.MakeValidFileName(filename) != filename;
            }
        }

        /// <summary>
        /// SelectAllCommand
        /// </summary>
        public IRelayCommand SelectAllCommand
        {
            get
            {
                return AddCommand(() =>
                {
                    // Makes every row checkable and selected in one pass, which also enters
                    // selection mode.
                    FlatBatches.Iterate(x => { x.IsCheckable = true; x.Selected = true; });
                    UpdateSelected();
                }, () => IsProcessingInput && !HasFileAction);
            }
        }

        /// <summary>
        /// SelectCommand
        /// </summary>
        public IRelayCommand SelectCommand
        {
            get
            {
                return AddCommand(() =>
                {
                    IsSelectable = true;
                }, () => IsProcessingInput && !IsSelectable && !HasFileAction);
            }
        }

        /// <summary>
        /// SelectedBatches
        /// </summary>
        public IReadOnlyList<BatchItem> SelectedBatches
        {
            // A new list is built on every read from all rows of all groups, so a caller holds a
            // snapshot that later reloads do not change.
            get { return Batches.SelectMany(x => x).Where(x => x.Selected ).ToList().AsReadOnly(); }
        }

        public BatchItem SelectedBatchItem
        {
            get { return _selectedBatchItem; }
            set
            {
                // Setting a non-null row runs the tap command; the command clears this back to
                // null after it finishes.
                if (Equals(_selectedBatchItem, value)) return;

                _selectedBatchItem = value;

                RaisePropertyChanged(() => SelectedBatchItem);

                if (_selectedBatchItem != null)
                {
                    this.BatchItemSelectedCommand.Execute(value);
                }
            }
        }

        /// <summary>
        /// SelectedCount
        /// </summary>
        public int SelectedCount
        {
            get { return SelectedBatches.Count; }
        }

        public string SelectedItems
        {
            get 
            {
                // Empty text for no selection, a singular phrase for one, and a formatted count
                // for more, for example 4 giving the plural phrase with 4.
                var count = SelectedCount;
                if (count == 0)
                {
                    return "";
                }
                else if (count == 1)
                {
                    return AppResources.OneItem;
                }
                else
                {
                    return string.Format(AppResources.XItems, count);
                }
            }
        }

        /// <summary>
        /// SingleItemSelectCommand
        /// </summary>
        public IRelayCommand<BatchItem> SingleItemSelectCommand
        {
            get
            {
                return AddCommand<BatchItem>((item) =>
                {
                    // Entering selection mode first makes all rows checkable and clears them, then
                    // the long-pressed row is selected.
                    IsSelectable = true;
                    item.Selected = true;
                }, item => !IsSelectable && !HasFileAction);
            }
        }

        public string Title
        {
            get
            {
                // At the project root the title names the list by project kind; deeper down it is
                // the last path segment, for example "Reports/Site" giving "Site".
                return string.IsNullOrEmpty(_projectRelativePath) ?
                    (_project.IsDummy ? AppResources.Batches : AppResources.Measurements) :
                    Path.GetFileName(_projectRelativePath);
            }
        }

        private FileAction FileAction
        {
            get { return _fileAction; }
            set
            {
                // Changing the mode re-announces every flag and command that depends on it.
                if (_fileAction == value) return;
                _fileAction = value;
                RaisePropertyChanged(() => HasFileAction);
                RaisePropertyChanged(() => ClearSelectionCommand);
                RaisePropertyChanged(() => EmailCommand);
                RaisePropertyChanged(() => SelectAllCommand);
                RaisePropertyChanged(() => SelectCommand);
                RaisePropertyChanged(() => SingleItemSelectCommand);
                RaisePropertyChanged(() => IsCopying);
                RaisePropertyChanged(() => IsDownloading);
                RaisePropertyChanged(() => IsMoving);
                RaisePropertyChanged(() => IsNewBatch);
                RaisePropertyChanged(() => IsSaving);
                RaisePropertyChanged(() => FileAction);
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Copies the navigation parameter into fields; the folder is not loaded here but in
        /// Activated.
        /// </summary>
        public override void Init(BatchesPageModelParameter parameter)
        {
            base.Init(parameter);

            _project = parameter.Project;
            _projectRelativePath = parameter.ProjectRelativePath;
            _buildPathHistory = parameter.BuildPathHistory;
            _buildPathHistorySections = parameter.BuildPathHistorySections;
            _expandAll = parameter.ExpandAll;

            // Types are added to existing sets, so a null parameter leaves them as they are.
            if (parameter.InitialExpanded != null)
            {
                _initialExpanded.UnionWith(parameter.InitialExpanded);
            }

            if (parameter.FilteredTypes != null)
            {
                _filteredTypes.UnionWith(parameter.FilteredTypes);
            }
            else
            {
                foreach (IndexedType type in Enum.GetValues(typeof(IndexedType)))
                {
                    _filteredTypes.Add(type);
                }
            }

            // Set last so the mode notifications fire after the other fields are in place.
            FileAction = parameter.Action;
        }

        protected override async Task Activated()
        {
            await base.Activated();
            // Activated and Deactivated pair this subscription and the cloud actions one below.
            _gaugeService.Gauges.CollectionChanged += HandleGaugesChanged;

            // With no folder path the list is not loaded and CurrentPath is left as it was.
            if (_projectRelativePath != null)
            {
                SelectedBatchItem = null;

                ShowBusyDelayed = true;
                try
                {
                    // Each time a page of this model comes to the front, the shared service's
                    // current folder becomes this page's folder, which copy, move and save then
                    // use as their destination.
                    _fileOperationService.CurrentPath = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);

                    // The selection taken before reloading is restored by path on the new rows;
                    // for example three selected rows of which two still exist give a count of 2.
                    var selected = SelectedBatches;
                    await GetBatches();

                    // Selection mode stays on only if at least one earlier selection survived the
                    // reload; otherwise every row becomes uncheckable.
                    int count = 0;
                    var batch = FlatBatches;
                    foreach (var x in batch)
                    {
                        if (selected.FirstOrDefault(y => y.IndexedRelativePath == x.IndexedRelativePath) != null)
                        {
                            x.Selected = true;
                            count++;
                        }
                    }

                    foreach( var x in batch)
                    {
                        x.IsCheckable = count > 0;
                    }
                }
                finally
                {
                    ShowBusyDelayed = false;
                }
            }

            UpdateCloudActionCount();

            // The cloud action list can be null, in which case only the badge is refreshed and
            // nothing is subscribed.
            if (_cloudService.CloudActions != null)
            {
                _cloudService.CloudActions.CollectionChanged += CloudActions_CollectionChanged;
            }

            UpdateFileAction();
            UpdateSelected();

            // The help overlay appears once, after a short pause, and the setting is cleared so it
            // is not shown again.
            await Task.Delay(500);
            if (_settingsService.ShowBatchesScreenHelp)
            {
                CoreMethods.OverlayPageModel<BatchesGuidePageModel, BatchesGuidePageModelParameter>(
                                new BatchesGuidePageModelParameter());

                _settingsService.ShowBatchesScreenHelp = false;
            }
        }

        protected override async Task Closed()
        {
            // Releases the message subscriptions and indexing registration that Opened created.
            MessagingCenterHelper.Unsubscribe<DownloadBatchesDetails>(this, "BatchesDownloadedMessage");
            MessagingCenterHelper.Unsubscribe(this, "CopyMoveCompleteMessage");
            MessagingCenterHelper.Unsubscribe<OpenItemMessageParams>(this, "OpenItemMessage");
            MessagingCenterHelper.Unsubscribe<bool>(this, "SelectedReportOutputsMessage");
            _indexingService.UnRegisterForUpdate(_indexingUpdateHandle);
            await base.Closed();
        }

        private async void HandleGaugesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var added = e.NewItems;
            if(added is not null)
            {
                if(added.Count > 0)
                {
                    await Task.Delay(250);
                }
            }
        }

        protected override async Task Deactivated()
        {
            // Removes the handlers added in Activated so a hidden page stops receiving collection
            // changes.
            if (_cloudService.CloudActions != null)
            {
                _cloudService.CloudActions.CollectionChanged -= CloudActions_CollectionChanged;
            }
            _gaugeService.Gauges.CollectionChanged -= HandleGaugesChanged;
            await base.Deactivated();
        }

        /// <summary>
        /// Inserts the pages that would lead to this folder below the current one, so going back
        /// walks up the path one level at a time.
        /// </summary>
        private void BuildNavigationHistory()
        {
            // The full indexed path is split on the platform separator with empty parts dropped,
            // for example "Data/P/F1/F2" giving four parts.
            var split = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath)
                           .Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            // Paths under "Data", matched without regard to case, belong to a project named by the
            // second part; paths under "Batches" use a dummy project rooted at "Batches".
            if (split.Length > 1 && string.Compare(split[0], "Data", true) == 0)
            {
                CoreMethods.PushPageModelBefore<ProjectsPageModel, ProjectsPageModelParameter>(new ProjectsPageModelParameter(_fileAction, _buildPathHistorySections, _filteredTypes, _expandAll));

                // When no project has that name, only the projects page is inserted.
                var project = _modelService.GetProject(split[1]);

                if (project != null)
                {
                    // The sections page is inserted only when more than one section flag is set.
                    if (_buildPathHistorySections.FlagCount() > 1)
                    {
                        CoreMethods.PushPageModelBefore<ProjectSectionsPageModel, ProjectSectionsPageModelParameter>(new ProjectSectionsPageModelParameter(project, _fileAction, _buildPathHistorySections, _filteredTypes, _expandAll));
                    }

                    // For "Data/P/F1/F2" the loop starts at index 2, inserts a page for the
                    // project root "" and one for "F1", and the current page is "F1/F2".
                    var start = 2;
                    var batchPath = "";

                    // A third part named "Reports" or "Documents" is folded into the start path,
                    // so "Data/P/Reports/X" inserts only a page for "Reports" before the current
                    // "Reports/X".
                    if(split.Length >= 3)
                    {
                        if (string.Compare(split[2], "Reports", true) == 0 ||
                            string.Compare(split[2], "Documents", true) == 0)
                        {
                            start++;
                            batchPath += (split[2]);
                        }
                    }

                    // Each inserted page gets the path built so far, and the next part is appended
                    // after the insert, so the last part is never given a page of its own.
                    for (var i = start; i < split.Length; i++)
                    {
                        CoreMethods.PushPageModelBefore<BatchesPageModel, BatchesPageModelParameter>(
                            new BatchesPageModelParameter(project, batchPath, _fileAction, false, null, _filteredTypes, _expandAll, 
                            ProjectSections.All));

                        if (!string.IsNullOrEmpty(batchPath))
                        {
                            batchPath += Path.DirectorySeparatorChar.ToString();
                        }
                        batchPath += split[i];
                    }

                }
            }
            else if (split.Length >= 1 && string.Compare(split[0], "Batches", true) == 0)
            {
                // Same walk for the "Batches" tree: "Batches/F1" inserts the projects page, maybe
                // the sections page, then a page for the root "" below the current "F1".
                CoreMethods.PushPageModelBefore<ProjectsPageModel, ProjectsPageModelParameter>(new ProjectsPageModelParameter(_fileAction, _buildPathHistorySections, _filteredTypes, _expandAll));

                if (_buildPathHistorySections.FlagCount() > 1)
                {
                    CoreMethods.PushPageModelBefore<LegacySectionsPageModel, LegacySectionsPageModelParameter>(new LegacySectionsPageModelParameter(_fileAction, _filteredTypes, _expandAll));
                }

                var batchPath = "";
                var project = new Project(_indexingService.IndexedRoot, "Batches", true);

                for (var i = 1; i < split.Length; i++)
                {
                    CoreMethods.PushPageModelBefore<BatchesPageModel, BatchesPageModelParameter>(
                        new BatchesPageModelParameter(project, batchPath, _fileAction, false, null, _filteredTypes, 
                        _expandAll, ProjectSections.All));

                    if (!string.IsNullOrEmpty(batchPath))
                    {
                        batchPath += Path.DirectorySeparatorChar.ToString();
                    }
                    batchPath += split[i];
                }
            }
        }

        /// <summary>
        /// Asks the user which report outputs to include and returns their answer, or false when
        /// they declined.
        /// </summary>
        private async Task<bool> AskReportOutputs(ReportOutputs availableReportOutputs)
        {
            // Only one question can wait at a time; a second call while one is pending returns
            // false straight away.
            if (_tcs == null)
            {
                _tcs = new TaskCompletionSource<bool>();

                await CoreMethods.PopupPageModel<ReportSettingsPageModel,
                ReportSettingsPageModelParameter>(new ReportSettingsPageModelParameter(availableReportOutputs));

                // Waits until the SelectedReportOutputsMessage handler in Opened completes the
                // task with the user's answer.
                var tmp = await _tcs.Task;
                _tcs = null;
                return tmp;
            }
            return false;
        }

        protected override async Task Opened()
        {
            await base.Opened();

            // Path history is built here, before the subscriptions below.
            if (_buildPathHistory)
            {
                BuildNavigationHistory();
            }

            MessagingCenterHelper.Subscribe<DownloadBatchesDetails>(this, "BatchesDownloadedMessage", HandleBatchDownload);

            MessagingCenterHelper.Subscribe<OpenItemMessageParams>(this, "OpenItemMessage", (s, info) =>
            {
                IsSelectable = false;
            });
            MessagingCenterHelper.Subscribe(this, "CopyMoveCompleteMessage", s =>
            {
                IsSelectable = false;
            });

            // Reports settings message sent back from dialog
            MessagingCenterHelper.Subscribe<bool>(this, "SelectedReportOutputsMessage", (s, info) =>
            {
                // A message that arrives when no question is pending is ignored.
                _tcs?.SetResult(info);
            });

            // Reloads the list whenever the index reports a change under this page's folder.
            _indexingUpdateHandle = _indexingService.RegisterForUpdates(
                Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath), HandleIndexingUpdate);
        }

        /// <summary>
        /// Reacts to a finished download that targeted this page's folder.
        /// </summary>
        private async void HandleBatchDownload(object arg1, DownloadBatchesDetails details)
        {
            var path = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);
            // Only a download for exactly this folder's path triggers a reload.
            if (string.Compare(details.IndexedRelaltivePath, path) == 0)
            {
                // The downloaded batch types replace the initially expanded set, so their groups
                // open when the list is rebuilt.
                _initialExpanded = new HashSet<IndexedType>(details.Batches.Select(x => x.IndexedType).Distinct());
                await GetBatches();
            }
        }

        /// <summary>
        /// Called by each BatchItem when its selection changes; when nothing is left selected the
        /// page leaves selection mode.
        /// </summary>
        private void ClearIfNoneSelected()
        {
            if (SelectedCount == 0)
            {
                ClearSelectionCommand.Execute(null);
            }
        }

        /// <summary>
        /// Keeps the cloud action badge in step with the service's list.
        /// </summary>
        private void CloudActions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCloudActionCount();
        }

        /// <summary>
        /// Rebuilds the grouped list: reads the index for this folder off the UI thread, filters
        /// and sorts the entries, groups them, keeps each group's expanded state and replaces the
        /// collection's contents.
        /// </summary>
        private async Task GetBatches()
        {
            var indexedPath = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);
            // Runs the index read on a worker thread so the page stays responsive.
            var batches = await Task.Run(() => _indexingService.GetIndexed(indexedPath, false, false));

            // Only at the project root are the "Documents" and "Reports" folder entries removed.
            if (string.IsNullOrEmpty(_projectRelativePath))
            {
                // Remove second level folders for Reports and Documents - these can be media files, so will be added to the first level
                batches.RemoveAll(x => x.FilePath == Path.Combine(indexedPath, "Documents") ||
                    x.FilePath == Path.Combine(indexedPath, "Reports"));
            }

            // Drops every entry whose type is not in the filter set.
            batches.RemoveAll(x => !_filteredTypes.Contains(x.IndexedType));

            // Sorted by type order first, then by name with an alphanumeric comparer, so "Batch2"
            // comes before "Batch10".
            var sorted = batches.OrderBy(o => o.IndexedType.GetInfo().Order).ThenBy(x => Path.GetFileNameWithoutExtension(x.FilePath), new AlphanumComparator()).ToList();

            // Because entries arrive sorted by type order, each new group starts when the grouping
            // key changes from the previous entry.
            var groupBatches = new List<BatchGroup>();
            BatchGroup batchGroup = null;

            // Reset the Documents and Reports just one above their grouping, first level
            bool isDocumentsOrReports = (_projectRelativePath + Path.DirectorySeparatorChar).StartsWith("Documents" + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase) ||
                (_projectRelativePath + Path.DirectorySeparatorChar).StartsWith("Reports" + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase);

            foreach (var item in sorted)
            {
                if (item is BatchIndexed batch)
                {
                    var info = batch.IndexedType.GetInfo();

                    // Batch entries share a group whenever their types have the same Group, and
                    // the group takes the type of its first entry.
                    if (batchGroup == null || batchGroup.IndexedType.GetInfo().Group != batch.IndexedType.GetInfo().Group)
                    {
                        // A group's previous expanded state is found by type in the current list,
                        // so a reload keeps what the user opened.
                        var existing = Batches.FirstOrDefault(x => x.IndexedType == batch.IndexedType);
                        bool initialExpanded = false;
                        if (existing == null)
                        {
                            // Expanded if the type is in the initial set, if expand-all is on, or
                            // if the previous group of this type was expanded.
                            initialExpanded = _initialExpanded.Contains(batch.IndexedType) | _expandAll;
                        }
                        else
                        {
                            initialExpanded = _initialExpanded.Contains(batch.IndexedType) | existing.Expanded | _expandAll;
                        }

                        batchGroup = new BatchGroup() {
                            Text = AppResources.ResourceManager.GetString(info.Resource),
                            IndexedType = batch.IndexedType,
                            Expanded = initialExpanded,
                        };

                        groupBatches.Add(batchGroup);
                    }

                    // Each row refers back to this page so its selection changes update the page.
                    var newBatch = new BatchItem(this) {
                        Text = Path.GetFileNameWithoutExtension(batch.FilePath),
                        Icon = info.Icon,
                        IndexedType = batch.IndexedType,
                        IndexedRelativePath = batch.FilePath
                    };

                    // All five label slots start disabled, then one slot per indexed label is
                    // enabled in order and filled with its description and value.
                    newBatch.Labels.Iterate(x => x.Enabled = false);
                    for (int i = 0; i < batch.Labels.Count; i++)
                    {
                        newBatch.Labels[i].Enabled = true;
                        newBatch.Labels[i].Header = batch.Labels[i].Description;
                        newBatch.Labels[i].Value = batch.Labels[i].Value;
                    }

                    batchGroup.Add(newBatch);
                }
                else if (item is EdfIndexed or PdfIndexed or FolderIndexed or MessageIndexed)
                {
                    var info = item.IndexedType.GetInfo();

                    // Files, folders and messages are grouped by their exact type.
                    if (batchGroup == null || batchGroup.IndexedType != item.IndexedType)
                    {
                        var existing = Batches.FirstOrDefault(x => x.IndexedType == item.IndexedType);

                        // Without a previous state, folder groups open, PDF and EDF groups open
                        // inside the Documents or Reports trees, and the rest start closed.
                        batchGroup = new BatchGroup() {
                            Text = AppResources.ResourceManager.GetString(info.Resource),
                            IndexedType = item.IndexedType,
                            Expanded = existing != null ? existing.Expanded : (item is FolderIndexed || ((item is PdfIndexed || item is EdfIndexed) && isDocumentsOrReports))
                        };

                        groupBatches.Add(batchGroup);
                    }

                    var newBatch = new BatchItem(this) {
                        Text = Path.GetFileNameWithoutExtension(item.FilePath),
                        Icon = info.Icon,
                        IndexedType = item.IndexedType,
                        IndexedRelativePath = item.FilePath
                    };

                    batchGroup.Add(newBatch);
                }
            }

            // Reorder list so groups are in correct place
            groupBatches.Sort((a, b) => a.IndexedType.GetInfo().Order.CompareTo(b.IndexedType.GetInfo().Order));

            // The existing collection instance is kept, so the Batches setter and its
            // notifications are not involved.
            Batches.Reset(groupBatches);
        }

        /// <summary>
        /// Runs when the index changes; the busy indicator is shown only if the page was taking
        /// input when the update arrived.
        /// </summary>
        private async void HandleIndexingUpdate()
        {
            // Captured once so the indicator is hidden only when this call showed it.
            var isVisible = IsProcessingInput;

            if (isVisible)
            {
                ShowBusyDelayed = true;
            }

            await GetBatches();

            if (isVisible)
            {
                ShowBusyDelayed = false;
            }
        }

        /// <summary>
        /// Shows the count as text, for example "3", or empty when the list is null or has no
        /// entries.
        /// </summary>
        private void UpdateCloudActionCount()
        {
            if ((_cloudService.CloudActions?.Count ?? 0) > 0)
            {
                CloudActionCount = _cloudService.CloudActions.Count.ToString();
            }
            else
            {
                CloudActionCount = "";
            }
        }

        /// <summary>
        /// Re-announces the mode flags after a modal returns.
        /// </summary>
        private void UpdateFileAction()
        {
            RaisePropertyChanged(() => FileAction);
            RaisePropertyChanged(() => HasFileAction);
            RaisePropertyChanged(() => IsMoving);
            RaisePropertyChanged(() => IsCopying);
        }

        /// <summary>
        /// Selection values are computed from the rows, not stored, so every dependent command and
        /// property is re-announced after a change.
        /// </summary>
        private void UpdateSelected()
        {
            ClearSelectionCommand.RaiseCanExecuteChanged();
            SelectCommand.RaiseCanExecuteChanged();

            RaisePropertyChanged(() => SelectedBatches);
            RaisePropertyChanged(() => SelectedCount);
            RaisePropertyChanged(() => SelectedItems);
            RaisePropertyChanged(() => HasSelected);
            RaisePropertyChanged(() => IsSelectable);
        }
        #endregion // Methods

        /// <summary>
        /// BatchItem
        /// </summary>
        public class BatchItem : INotifyPropertyChanged
        {
            /// <summary>
            /// Each row always holds this many label slots.
            /// </summary>
            public const int MaxLabels = 5;

            #region Fields
            /// <summary>
            /// The owning page, called back whenever Selected changes.
            /// </summary>
            private BatchesPageModel _pageModel;

            private string _icon;
            private string _indexedRelativePath;
            private IndexedType _indexedType;
            private bool _isCheckable;
            private List<MaxLabels> _labels = new List<MaxLabels>();
            private bool _selected;
            private string _text;
            #endregion // Fields

            #region Events
            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;
            #endregion // Events

            #region Constructor     
            /// <summary>
            /// Creates all label slots up front, so GetBatches only enables and fills them.
            /// </summary>
            public BatchItem(BatchesPageModel pageModel)
            {
                _pageModel = pageModel;

                for (int i = 0; i < MaxLabels; i++)
                {
                    Labels.Add(new MaxLabels());
                }
            }
            #endregion // Constructor

            #region Properties
            /// <summary>
            /// True when any slot is enabled; null slots are skipped.
            /// </summary>
            public bool HasLabels
            {
                get 
                {
                    foreach (var label in Labels)
                    {
                        if (label != null && label.Enabled)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            public double Height
            {
                // Row height grows with enabled labels, for example 3 labels giving 50 + 3 × 20 =
                // 110.
                get { return 50 + (LabelCount * 20); }
            }

            /// <summary>
            /// Icon
            /// </summary>
            public string Icon
            {
                get { return _icon; }
                set
                {
                    if (string.Equals(_icon, value, StringComparison.Ordinal)) return;
                    
                        _icon = value;
                        OnPropertyChanged("Icon");
                }
            }

            /// <summary>
            /// Path - will start with with Data/comp/proj/batch/etc, or just files/ folder files
            /// </summary>
            public string IndexedRelativePath
            {
                get { return _indexedRelativePath; }
                set
                {
                    if (string.Equals(_indexedRelativePath, value, StringComparison.Ordinal)) return;
                    
                        _indexedRelativePath = value;
                        OnPropertyChanged("IndexedRelativePath");
                }
            }

            /// <summary>
            /// IndexedType
            /// </summary>
            public IndexedType IndexedType
            {
                get { return _indexedType; }
                set
                {
                    if (_indexedType == value) return;
                    _indexedType = value;
                    OnPropertyChanged("IndexedType");
                }
            }

            /// <summary>
            /// IsCheckable
            /// </summary>
            public bool IsCheckable
            {
                get { return _isCheckable; }
                set
                {
                    if (_isCheckable == value) return;
                    _isCheckable = value;
                    OnPropertyChanged("IsCheckable");
                }
            }

            /// <summary>
            /// Counts enabled slots, from 0 up to the number of slots.
            /// </summary>
            public int LabelCount
            {
                get
                {
                    var count = 0;
                    foreach (var label in Labels)
                    {
                        if (label.Enabled)
                        {
                            count++;
                        }
                    }
                    return count;
                }
            }

            /// <summary>
            /// Replacing the list re-announces the label-derived values; changing a slot in place
            /// does not.
            /// </summary>
            public List<MaxLabels> Labels
            {
                get { return _labels; }
                set
                {
                    if (Equals(_labels, value)) return;
                    _labels = value;
                    OnPropertyChanged("HasLabels");
                    OnPropertyChanged("LabelCount");
                    OnPropertyChanged("Height");
                    OnPropertyChanged("Labels");
                }
            }

            /// <summary>
            /// Selected
            /// </summary>
            public bool Selected
            {
                // A change is passed to the page, which leaves selection mode when nothing remains
                // selected and refreshes its selection commands.
                get { return _selected; }
                set
                {
                    if (_selected == value) return;
                    _selected = value;
                    OnPropertyChanged("Selected");
                    // Called after the change notice so the page reads the new value.
                    _pageModel.ClearIfNoneSelected();
                    _pageModel.UpdateSelected();
                }
            }

            /// <summary>
            /// Text
            /// </summary>
            public string Text
            {
                get { return _text; }
                set
                {
                    if (string.Equals(_text, value, StringComparison.Ordinal)) return;
                    
                        _text = value;
                        OnPropertyChanged("Text");
                }
            }
            #endregion // Properties

            #region Methods
            /// <summary>
            /// Raises the change event for the named property; nothing happens when no handler is
            /// attached.
            /// </summary>
            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion // Methods
        }

        /// <summary>
        /// BatchGroup
        /// </summary>
        public class BatchGroup : ObservableCollectionFast<BatchItem>, IFoldableListViewExpandState
        {
            #region Fields
            /// <summary>
            /// A group is a list of rows with a header text, its entry type and a fold state that
            /// GetBatches carries across reloads.
            /// </summary>
            private IndexedType _indexedType;
            private string _text;
            private bool _expanded;
            #endregion // Fields

            #region Properties

            /// <summary>
            /// IndexedType
            /// </summary>
            public IndexedType IndexedType
            {
                get { return _indexedType; }
                set
                {
                    if (_indexedType == value) return;
                    _indexedType = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IndexedType"));
                }
            }

            /// <summary>
            /// Text
            /// </summary>
            public string Text
            {
                get { return _text; }
                set
                {
                    if (string.Equals(_text, value, StringComparison.Ordinal)) return;
                    
                        _text = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("Text"));
                }
            }

            /// <summary>
            /// Expanded
            /// </summary>
            public bool Expanded
            {
                get { return _expanded; }
                // Read back by GetBatches to restore the fold state after a reload.
                set
                {
                    if (_expanded == value) return;
                    _expanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
                }
            }
            #endregion // Properties
        }

        /// <summary>
        /// One label slot on a row: Enabled says whether it is shown, and Header and Value stay
        /// null until GetBatches fills them.
        /// </summary>
        public class MaxLabels
        {
            public bool Enabled { get; set; }

            public string Header { get; set; } = null;

            public string Value { get; set; } = null;
        }
    }
}
