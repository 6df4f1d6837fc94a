using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The sections of one project (measurements, documents, reports), limited to those the page
    /// was opened with. Each section opens the project's batches page at that section's folder,
    /// carrying on the file action, type filter and expand-all setting. In a copy, move or save the
    /// bar's "here" buttons act on the project's own folder.
    /// </summary>
    public class ProjectSectionsPageModel : FreshBasePageModel<ProjectSectionsPageModelParameter>
    {
        private IFileOperationService _fileOperationService;
        private IIndexingService _indexingService;
        private FileAction _fileAction;
        private bool _expandAll;
        private HashSet<IndexedType> _filteredTypes;
        private Project _project;
        private ProjectSections _projectSections;
        private ObservableCollection<SectionItem> _sections = new ObservableCollection<SectionItem>();
        private SectionItem _selectedSectionItem;

        public ProjectSectionsPageModel(IIndexingService indexingService, IFileOperationService fileOperationService)
        {
            _indexingService = indexingService;
            _fileOperationService = fileOperationService;
        }

        public IRelayCommand CancelCopyMoveCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

        public IRelayCommand CopyHereCommand => AddAsyncCommand(async () =>
        {
            await _fileOperationService.ExecuteAction(FileAction.Copy);
            MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

        /// <summary>
        /// True while the page is part of a picker (copy, move, save, download, create or select),
        /// which shows the bar with Cancel.
        /// </summary>
        public bool HasFileAction => HasAction(_fileAction);

        public bool IsCopying => _fileAction == FileAction.Copy;

        public bool IsMoving => _fileAction == FileAction.Move;

        public bool IsSaving => _fileAction == FileAction.Save;

        public IRelayCommand MoveHereCommand => AddAsyncCommand(async () =>
        {
            await _fileOperationService.ExecuteAction(FileAction.Move);
            MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

        /// <summary>
        /// Saves the file the save was started with under the name already chosen, asking first
        /// when that would overwrite a file, then reports the saved path as BatchesPageModel does.
        /// </summary>
        public IRelayCommand SaveHereCommand => AddAsyncCommand(async () =>
        {
            var save = true;
            if (_fileOperationService.SaveWillOverwrite)
            {
                save = await CoreMethods.DisplayAlert(AppResources.Overwrite, AppResources.OverwriteExistingFile,
                    AppResources.Yes, AppResources.No);
            }

            if (save)
            {
                await _fileOperationService.ExecuteAction(FileAction.Save);
                var openFileName = Path.Combine(_fileOperationService.CurrentPath,
                    _fileOperationService.SaveToFilename + _fileOperationService.SaveToExtension);
                await CoreMethods.PopModalNavigationService();
                MessagingCenterHelper.Send(this, "FileSavedMessage", openFileName);

                if (_fileOperationService.OpenAfterSave)
                {
                    MessagingCenterHelper.Send(this, "OpenItemMessage", new OpenItemMessageParams(openFileName));
                }
            }
        }, () => IsProcessingInput && IsSaveToFilenameValid(_fileOperationService.SaveToFilename));

        public IRelayCommand<SectionItem> SectionItemSelectedCommand => AddAsyncCommand<SectionItem>(async item =>
        {
            await OpenSection(CoreMethods, _project, item.Section, _fileAction, _projectSections, _filteredTypes, _expandAll);
        }, item => IsProcessingInput && item != null);

        public ObservableCollection<SectionItem> Sections
        {
            get => _sections;
            set
            {
                if (Equals(_sections, value))
                {
                    return;
                }

                _sections = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the list selection: picking a row opens its section, then the selection is
        /// cleared so the same row can be picked again on return.
        /// </summary>
        public SectionItem SelectedSectionItem
        {
            get => _selectedSectionItem;
            set
            {
                if (Equals(_selectedSectionItem, value))
                {
                    return;
                }

                _selectedSectionItem = value;
                RaisePropertyChanged();
                if (_selectedSectionItem != null)
                {
                    SectionItemSelectedCommand.Execute(value);
                }

                _selectedSectionItem = null;
                RaisePropertyChanged();
            }
        }

        public string Title => _project?.Name ?? "";

        public override void Init(ProjectSectionsPageModelParameter parameter)
        {
            base.Init(parameter);

            _project = parameter.Project;
            _fileAction = parameter.Action;
            _projectSections = parameter.Sections;
            _filteredTypes = parameter.FilteredTypes;
            _expandAll = parameter.ExpandAll;

            foreach (ProjectSections section in new[] { ProjectSections.Measurements, ProjectSections.Documents, ProjectSections.Reports })
            {
                if (_projectSections.HasFlag(section))
                {
                    Sections.Add(new SectionItem
                    {
                        Section = section,
                        ImageSource = SectionImage(section),
                        Text = SectionText(section)
                    });
                }
            }
        }

        protected override async Task Activated()
        {
            await base.Activated();
            SetCurrentPath();
        }

        protected override async Task Opened()
        {
            await base.Opened();
            SetCurrentPath();
        }


        /// <summary>
        /// Pushes the batches page of one section of a project. The projects page uses this too
        /// when only one section is offered, so no sections page is shown.
        /// </summary>
        internal static Task OpenSection(IPageModelCoreMethods coreMethods, Project project, ProjectSections section,
            FileAction action, ProjectSections sections, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            return coreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(
                new BatchesPageModelParameter(project, SectionPath(section), action, false, null, filteredTypes, expandAll, sections));
        }

        /// <summary>
        /// The file actions that make a browsing page part of a picker; the same set
        /// BatchesPageModel.HasFileAction uses.
        /// </summary>
        internal static bool HasAction(FileAction action)
        {
            return action == FileAction.Copy || action == FileAction.Move || action == FileAction.Save ||
                   action == FileAction.Download || action == FileAction.Create || action == FileAction.SelectFile;
        }

        /// <summary>
        /// A save name is valid when it is not blank after trimming and holds no character a file
        /// name may not hold.
        /// </summary>
        internal static bool IsSaveToFilenameValid(string saveToFilename)
        {
            var filename = saveToFilename?.Trim();
            return !string.IsNullOrEmpty(filename) && PathHelper.MakeValidFileName(filename) == filename;
        }

        private static string SectionImage(ProjectSections section)
        {
            switch (section)
            {
                case ProjectSections.Documents:
                    return "librarydocument.png";
                case ProjectSections.Reports:
                    return "reports.png";
                default:
                    return "analysis.png";
            }
        }

        /// <summary>
        /// The section's folder relative to the project: the measurements are in the project's own
        /// folder, documents and reports in the folders of those names inside it.
        /// </summary>
        private static string SectionPath(ProjectSections section)
        {
            switch (section)
            {
                case ProjectSections.Documents:
                    return IndexedPaths.Documents;
                case ProjectSections.Reports:
                    return IndexedPaths.Reports;
                default:
                    return "";
            }
        }

        private static string SectionText(ProjectSections section)
        {
            switch (section)
            {
                case ProjectSections.Documents:
                    return AppResources.Documentation;
                case ProjectSections.Reports:
                    return AppResources.Report;
                default:
                    return AppResources.Measurements;
            }
        }

        /// <summary>
        /// While a copy, move or save is under way, "here" on this page is the project's own
        /// folder, where the measurements are.
        /// </summary>
        private void SetCurrentPath()
        {
            if (HasFileAction)
            {
                _fileOperationService.CurrentPath = _project.GetIndexedRelativePath(_indexingService.IndexedRoot);
            }
        }

        public class SectionItem
        {
            public string ImageSource { get; set; }

            public ProjectSections Section { get; set; }

            public string Text { get; set; }
        }
    }

    public class ProjectSectionsPageModelParameter
    {
        /// <summary>
        /// The project, the file action its pages carry on, the sections to offer and, passed on to
        /// the batches pages, the types to list (null for all) and whether to expand every group.
        /// </summary>
        public ProjectSectionsPageModelParameter(Project project, FileAction action, ProjectSections sections,
            HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            Project = project;
            Action = action;
            Sections = sections;
            FilteredTypes = filteredTypes;
            ExpandAll = expandAll;
        }

        public FileAction Action { get; }

        public bool ExpandAll { get; }

        public HashSet<IndexedType> FilteredTypes { get; }

        public Project Project { get; }

        public ProjectSections Sections { get; }
    }
}
