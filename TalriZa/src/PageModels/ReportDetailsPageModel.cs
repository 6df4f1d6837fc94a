/*
 * Shows the batch slots of a custom report and lets the user pick a batch file for each slot,
 * writing that choice back into the report. Init stores the report and project and works out the
 * indexed folder to browse. Opened subscribes to "FileSelectedMessage" and builds one BatchItem
 * per report batch. SelectBatchCommand remembers the tapped item and opens a modal file browser.
 * When that browser sends a path, HandleSelectedFile loads the batch into the report entry and
 * bumps the report's change counter. Opened and Closed must stay paired so the message
 * subscription never outlives the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.IO;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class ReportDetailsPageModel : FreshBasePageModel<ReportTemplateViewerPageModelParameter>
    {
        /// <summary>
        /// Shared with the modal browsers: its Paths, PathRoot and CurrentPath are reset before
        /// each browse.
        /// </summary>
        readonly IFileOperationService _fileOperationService;
        readonly IIndexingService _indexingService;
        readonly IModelService _modelService;
        readonly IUnitService _unitService;
        /// <summary>
        /// Folder under the indexed root to browse from: the project's indexed path joined with the
        /// page's relative path, or "Data" when there is no project.
        /// </summary>
        string _indexedRelativePath;
        /// <summary>
        /// Slot waiting for a file from the browser; HandleSelectedFile only acts while this is set
        /// and clears it every time.
        /// </summary>
        BatchItem _activeItem;
        CustomReport _report;
        /// <summary>
        /// _lastProject starts as the page's project and then follows the project of the last
        /// picked file, so the next browse opens there; while it is null, the project list is shown
        /// instead.
        /// </summary>
        Project _project, _lastProject;
        /// <summary>
        /// Folder of the last picked batch within _lastProject, e.g. "sub" after picking
        /// "sub/run.x", or "" for a file at the project's top level.
        /// </summary>
        string _lastRelativePath;
        bool _isNew;

        public ReportDetailsPageModel(IIndexingService indexingService, IModelService modelService, IFileOperationService fileOperationService, IUnitService unitService)
        {
            _indexingService = indexingService;
            _modelService = modelService;
            _fileOperationService = fileOperationService;
            _unitService = unitService;
        }

        public ObservableCollectionFast<BatchItem> Batches { get; } = new ObservableCollectionFast<BatchItem>();

        public string Description => _report.Description;

        public bool HasDescription => !String.IsNullOrEmpty(_report.Description);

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

        public IRelayCommand<BatchItem> SelectBatchCommand => AddAsyncCommand<BatchItem>
        (
            async batchitem =>
            {
                // Browsing starts clean at the page's indexed folder, not at whatever path an
                // earlier file operation left behind.
                _fileOperationService.Paths.Clear();
                _fileOperationService.PathRoot = _indexedRelativePath;
                _fileOperationService.CurrentPath = _indexedRelativePath;

                _activeItem = batchitem;

                // With a known project the batch browser opens straight in it, starting at the
                // last used folder. Without one the user first picks a project. Both browsers list
                // folders plus files of the slot's own IndexedType only.
                if (_lastProject != null)
                {
                    var page = new FreshNavigationContainer<BatchesPageModel, BatchesPageModelParameter>(
                        FreshIOC.Container.Resolve<BatchesPageModel>(),
                        ColorHelper.GaltadexOrange,
                        new BatchesPageModelParameter(
                            _lastProject,
                            _lastRelativePath,
                            FileAction.SelectFile,
                            true,
                            null,
                            new HashSet<IndexedType> { IndexedType.Folder, batchitem.IndexedType },
                            true,
                            ProjectSections.Measurements),
                            "SelectBatch");
                    await CoreMethods.PushNewNavigationServiceModal(page);
                }
                else
                {
                    var page = new FreshNavigationContainer<ProjectsPageModel, ProjectsPageModelParameter>(
                        FreshIOC.Container.Resolve<ProjectsPageModel>(),
                        ColorHelper.GaltadexOrange,
                        new ProjectsPageModelParameter(
                            FileAction.SelectFile,
                            ProjectSections.Measurements,
                            new HashSet<IndexedType> { IndexedType.Folder, batchitem.IndexedType },
                            false),
                            "SelectBatch");
                    await CoreMethods.PushNewNavigationServiceModal(page);
                }
            },
            batchitem => IsProcessingInput
        );

        public override void Init(ReportTemplateViewerPageModelParameter parameter)
        {
            base.Init(parameter);

            if (parameter.Project != null)
                _indexedRelativePath = Path.Combine(parameter.Project.GetIndexedRelativePath(_indexingService.IndexedRoot), parameter.ProjectRelativePath);
            else
                _indexedRelativePath = "Data";

            _project = parameter.Project;
            _report = parameter.ReportTemplate;
            IsNew = parameter.IsNew;
            // Until a file is picked, the batch browser opens at the top of the page's own
            // project.
            _lastProject = _project;
            _lastRelativePath = "";
        }

        protected async override Task Closed()
        {
            MessagingCenterHelper.Unsubscribe<string>(this, "FileSelectedMessage");

            await base.Closed();
        }

        protected async override Task Opened()
        {
            await base.Opened();

            MessagingCenterHelper.Subscribe<string>(this, "FileSelectedMessage", HandleSelectedFile);

            var results = new List<BatchItem>();
            // Embedded batches show as "EmbeddedProjectName/EmbeddedBatchFilePath". Other batches
            // get "", so HasSelected is false until the user picks a file.
            foreach (var batchinfo in _report.Batches)
            {
                var result = new BatchItem(batchinfo.Key, batchinfo.Value.Description, _modelService.GetBatchIndexedType(batchinfo.Value.MobileBatchTypeName));
                result.FileName = batchinfo.Value.Embedded ? Path.Combine(batchinfo.Value.EmbeddedProjectName, batchinfo.Value.EmbeddedBatchFilePath) : "";
                results.Add(result);
            }
            // Reset swaps the whole list at once, so each Opened rebuilds the slots from the
            // report's current state.
            Batches.Reset(results);
        }

        void HandleSelectedFile(object sender, string indexedRelativePath)
        {
            // Messages that arrive when no slot is waiting, for example from another page's
            // browser, are ignored.
            if (_activeItem != null)
            {
                // Splits the indexed path into its project and the path inside it, so the slot
                // shows "Project/relative/path" and the next browse can start in that folder.
                _modelService.GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(indexedRelativePath, out var project, out var relativePath);
                _activeItem.FileName = Path.Combine(project.Name, relativePath);
                _lastProject = project;
                _lastRelativePath = Path.GetDirectoryName(relativePath);
                // The loaded batch replaces the slot's content in the shared report, and its units
                // are reset through the unit service.
                _report.Batches[_activeItem.Key].Batch = _modelService.GetBatch(project, relativePath, BatchSync.Flags.All);
                _report.Batches[_activeItem.Key].ResetBatchUnits(_unitService.UnitViaReportId);
                // The embedded fields are cleared so the entry refers to the picked file, not to
                // the copy stored inside the report.
                _report.Batches[_activeItem.Key].EmbeddedBatchFilePath = "";
                _report.Batches[_activeItem.Key].EmbeddedProjectName = "";
                _report.Batches[_activeItem.Key].Embedded = false;
                // Bumping Modified makes the viewer's Cancel ask before it discards the report.
                _report.Modified++;
            }

            _activeItem = null;
        }

        /// <summary>
        /// Bindable row for one report batch slot. Key is the index into the report's Batches, and
        /// FileName is the only value that changes after construction.
        /// </summary>
        public class BatchItem : INotifyPropertyChanged
        {
            string _fileName;

            public BatchItem(int key, string description, IndexedType indexedType, string fileName = "")
            {
                Key = key;
                Description = description;
                IndexedType = indexedType;
                FileName = fileName;
            }

            public string Description { get; }

            public string FileName
            {
                get => _fileName;
                set
                {
                    // An equal value raises no notifications. Otherwise the two derived properties
                    // are announced before FileName itself.
                    if (String.Equals(_fileName, value))
                        return;

                    _fileName = value;
                    OnPropertyChanged(nameof(FileNameWithoutExtension));
                    OnPropertyChanged(nameof(HasSelected));
                    OnPropertyChanged(nameof(FileName));
                }
            }

            /// <summary>
            /// Example: "Proj/a/b.xyz" gives directory "Proj/a" and name "b", so it shows
            /// "Proj/a/b". With no file selected it is "".
            /// </summary>
            public string FileNameWithoutExtension => HasSelected ? Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName)) : "";

            public bool HasSelected => !String.IsNullOrEmpty(FileName);

            public string Icon => IndexedType.GetInfo().Icon;

            public IndexedType IndexedType { get; }

            public int Key { get; }

            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler propertyChanged = PropertyChanged;
                if (propertyChanged != null)
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
