/*
 * Runs the custom report editor's main tab: cancel, save to a project or browser, and email as
 * PDF.
 */
using System;
using System.IO;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    public class ReportTemplateViewerPageModel : FreshBasePageModel<ReportTemplateViewerPageModelParameter>
    {
        /// <summary>
        /// Indexed folder that receives saved reports: the project's indexed path plus the relative
        /// path, or "Data" without a project.
        /// </summary>
        string _indexedRelativePath;
        readonly IIndexingService _indexingService;
        CustomReport _report;
        readonly IReportService _reportService;
        readonly IFileOperationService _fileOperationService;
        readonly IApplicationInfoService _applicationInfoService;
        readonly IEmailService _emailService;
        /// <summary>
        /// Report Id at Init, used to find and remove the old file when saving under a project.
        /// </summary>
        string _originalName;
        string _title;
        bool _isNew;
        Project _project;

        public ReportTemplateViewerPageModel(
            IIndexingService indexingService,
            IReportService reportService,
            IFileOperationService fileOperationService,
            IApplicationInfoService applicationInfoService,
            IEmailService emailService)
        {
            _indexingService = indexingService;
            _reportService = reportService;
            _fileOperationService = fileOperationService;
            _applicationInfoService = applicationInfoService;
            _emailService = emailService;
        }

        public IRelayCommand CancelCommand
        {
            get
            {
                return AddAsyncCommand
                (
                    async () =>
                    {
                        // The || short-circuits: with no recorded changes the page closes at once,
                        // and otherwise only after the user confirms abandoning them.
                        if (
                            _report.Modified == 0 ||
                            await CoreMethods.DisplayAlert(AppResources.DoYouWishToAbandonChangesToReport, "", AppResources.Yes, AppResources.No))
                        {
                            await CoreMethods.PopPageModel(true);
                        }
                    },
                    () => IsProcessingInput
                );
            }
        }

        public IRelayCommand SaveCommand
        {
            get
            {
                return AddAsyncCommand
                (
                    async () =>
                    {
                        // With no project the user picks the destination. The report is written to
                        // "Report" plus the EDF extension in the temporary folder, and that single
                        // path is handed to the project browser with Save.
                        if (_project == null)
                        {
                            ShowBusy = true;
                            var temporaryReportFilename = Path.Combine(_applicationInfoService.TemporaryRoot, "Report" + IndexedType.EdfFile.GetInfo().Extension);
                            await _reportService.SaveCustomReport(_report, temporaryReportFilename);
                            ShowBusy = false;

                            _fileOperationService.Paths.Clear();
                            _fileOperationService.Paths.Add(temporaryReportFilename);
                            _fileOperationService.PathRoot = "";
                            _fileOperationService.SaveToDescription = AppResources.ReportName;
                            // The suggested save name is the report Id, or empty when the report
                            // has none.
                            _fileOperationService.SaveToFilename = _report.Id ?? "";
                            _fileOperationService.SaveToExtension = IndexedType.EdfFile.GetInfo().Extension;
                            _fileOperationService.OpenAfterSave = false;

                            var page = new FreshNavigationContainer<ProjectsPageModel, ProjectsPageModelParameter>(
                                FreshIOC.Container.Resolve<ProjectsPageModel>(),
                                ColorHelper.GaltadexOrange,
                                new ProjectsPageModelParameter(
                                    FileAction.Save,
                                    ProjectSections.All),
                                "SaveReport");
                            // The page stays open here; HandleSavedFile closes it when the browser
                            // reports the file as saved.
                            await CoreMethods.PushNewNavigationServiceModal(page);
                        }
                        else
                        {
                            // The prompt is prefilled with the current Id, and Cancel leaves the
                            // page untouched.
                            var promptResult = await CoreMethods.DisplayPrompt(AppResources.ReportName, "", AppResources.Save, AppResources.Cancel, _report.Id ?? "");
                            if (promptResult.Ok)
                            {
                                var temporaryReportFilename = Path.Combine(_indexedRelativePath, promptResult.Value + IndexedType.EdfFile.GetInfo().Extension);
                                var save = true;
                                // The overwrite check runs only for a new report or a changed
                                // name. Re-saving report "A" as "A" replaces its own file without
                                // asking, while renaming "A" to "B" when "B" already exists asks
                                // first.
                                if (IsNew || _originalName != promptResult.Value)
                                {
                                    if (_fileOperationService.Exists(temporaryReportFilename))
                                        save = await CoreMethods.DisplayAlert(AppResources.Overwrite, AppResources.OverwriteExistingFile, AppResources.Yes, AppResources.No);
                                }
                                if (save)
                                {
                                    ShowBusy = true;
                                    // The report is written to a temporary file first, so a
                                    // failed write leaves the existing report in place.
                                    var savedReportFilename = Path.Combine(_applicationInfoService.TemporaryRoot, "Report" + IndexedType.EdfFile.GetInfo().Extension);
                                    await _reportService.SaveCustomReport(_report, savedReportFilename);
                                    if (!IsNew)
                                    {
                                        // For an existing report the file under its original name
                                        // is deleted and that removal re-indexed. Renaming "A" to
                                        // "B" therefore leaves only "B" behind.
                                        var source = Path.Combine(_indexedRelativePath, _originalName + IndexedType.EdfFile.GetInfo().Extension);
                                        File.Delete(Path.Combine(_indexingService.IndexedRoot, source));
                                        _indexingService.UpdateFile(source);
                                    }
                                    // The delete happens before this move, so an unchanged name
                                    // still ends with one file.
                                    File.Move(savedReportFilename, Path.Combine(_indexingService.IndexedRoot, temporaryReportFilename), true);
                                    _indexingService.UpdateFile(temporaryReportFilename);
                                    ShowBusy = false;
                                    await CoreMethods.PopPageModel(true);
                                }
                            }
                        }
                    },
                    () => IsProcessingInput
                );
            }
        }

        /// <summary>
        /// Mirrors the email service, so the view can hide emailing where it is unavailable.
        /// </summary>
        public bool CanSendEmail => _emailService.CanSend;

        public IRelayCommand EmailCommand
        {
            get
            {
                return AddAsyncCommand
                (
                    async () =>
                    {
                        ShowBusy = true;
                        // The PDF is named after the Id, then the Name, then a default resource
                        // text. For example, with no Id and Name "Inspection" it is
                        // "Inspection.pdf" in the temporary folder.
                        var temporaryReportFilename = Path.Combine(_applicationInfoService.TemporaryRoot, (_report.Id ?? _report.Name ?? AppResources.TalriZaReport) + ".pdf");
                        await _reportService.GenerateCustomReport(_report, Path.Combine(_indexingService.IndexedRoot, temporaryReportFilename));
                        ShowBusy = false;
                        // The close question comes only when ShowDraft returns true. Choosing
                        // Close pops the editor, and Continue keeps it open.
                        if (await _emailService.ShowDraft(AppResources.TalriZaReport,
                                                          new List<string> { temporaryReportFilename } ))
                        {
                            if (await CoreMethods.DisplayAlert(AppResources.Close, AppResources.DoYouWishToCloseReport, AppResources.Close, AppResources.Continue))
                            {
                                await CoreMethods.PopPageModel(true);
                            }
                        }
                    },
                    () => IsProcessingInput
                );
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (String.Equals(_title, value))
                    return;

                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public bool IsNew
        {
            get => _isNew;
            set
            {
                if (_isNew == value)
                    return;

                _isNew = value;
                RaisePropertyChanged(nameof(IsNew));
            }
        }

        public override void Init(ReportTemplateViewerPageModelParameter parameter)
        {
            base.Init(parameter);

            // Uses the same path rule as ReportDetailsPageModel.Init, so both tabs work against
            // the same folder.
            if (parameter.Project != null)
                _indexedRelativePath = Path.Combine(parameter.Project.GetIndexedRelativePath(_indexingService.IndexedRoot), parameter.ProjectRelativePath);
            else
                _indexedRelativePath = "Data";

            _project = parameter.Project;
            _report = parameter.ReportTemplate;
            // Captured before any edits, so SaveCommand can tell a rename from a re-save.
            _originalName = _report.Id;
            IsNew = parameter.IsNew;
            // Only need to set the inital data values once so we don't destroy user entry
            if (IsNew)
                _report.GetFieldInitialValues();

            // A new report may have no Id yet, so its Name is shown instead.
            Title = _report.Id ?? _report.Name;
            // Whatever setup changed, editing starts with the counter at zero, so Cancel right
            // after opening does not prompt.
            _report.Modified = 0;
        }

        protected async override Task Opened()
        {
            await base.Opened();

            MessagingCenterHelper.Subscribe<string>(this, "FileSavedMessage", HandleSavedFile);
            _report.ModifiedChanged += Report_ModifiedChanged;
        }

        protected async override Task Closed()
        {
            _report.ModifiedChanged -= Report_ModifiedChanged;
            MessagingCenterHelper.Unsubscribe<string>(this, "FileSavedMessage");

            await base.Closed();
        }

        /// <summary>
        /// Any "FileSavedMessage" received while the page is open closes it. The path in the
        /// message is not used.
        /// </summary>
        async void HandleSavedFile(object sender, string indexedRelativePath)
        {
            await CoreMethods.PopPageModel(true);
        }

        /// <summary>
        /// Whenever Modified changes, the email and save commands are asked to re-evaluate whether
        /// they can run, on the main thread.
        /// </summary>
        void Report_ModifiedChanged(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread
            (
                () =>
                {
                    EmailCommand.RaiseCanExecuteChanged();
                    SaveCommand.RaiseCanExecuteChanged();
                }
            );
        }
    }
}
