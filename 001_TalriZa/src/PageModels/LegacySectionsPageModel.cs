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
    /// The sections of the legacy layout, kept from before projects existed: the batches in the
    /// root "Batches" folder and the reports in the root "Saved Reports" folder. The batches open
    /// in the batches page as the "Batches" dummy project; the saved reports open in the files
    /// page. The file action, type filter and expand-all setting are carried on; in a copy, move or
    /// save the bar's "here" buttons act on the "Batches" folder.
    /// </summary>
    public class LegacySectionsPageModel : FreshBasePageModel<LegacySectionsPageModelParameter>
    {
        private IFileOperationService _fileOperationService;
        private IIndexingService _indexingService;
        private FileAction _fileAction;
        private bool _expandAll;
        private HashSet<IndexedType> _filteredTypes;
        private ObservableCollection<SectionItem> _sections = new ObservableCollection<SectionItem>();
        private SectionItem _selectedSectionItem;

        public LegacySectionsPageModel(IIndexingService indexingService, IFileOperationService fileOperationService)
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

        public bool HasFileAction => ProjectSectionsPageModel.HasAction(_fileAction);

        public bool IsCopying => _fileAction == FileAction.Copy;

        public bool IsMoving => _fileAction == FileAction.Move;

        public bool IsSaving => _fileAction == FileAction.Save;

        public IRelayCommand MoveHereCommand => AddAsyncCommand(async () =>
        {
            await _fileOperationService.ExecuteAction(FileAction.Move);
            MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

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
        }, () => IsProcessingInput && ProjectSectionsPageModel.IsSaveToFilenameValid(_fileOperationService.SaveToFilename));

        public IRelayCommand<SectionItem> SectionItemSelectedCommand => AddAsyncCommand<SectionItem>(async item =>
        {
            await OpenSection(CoreMethods, _indexingService.IndexedRoot, item.Section, _fileAction, _filteredTypes, _expandAll);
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

        public override void Init(LegacySectionsPageModelParameter parameter)
        {
            base.Init(parameter);

            _fileAction = parameter.Action;
            _filteredTypes = parameter.FilteredTypes;
            _expandAll = parameter.ExpandAll;

            Sections.Add(new SectionItem
            {
                Section = ProjectSections.Measurements,
                ImageSource = "analysis.png",
                Text = AppResources.Batches
            });
            Sections.Add(new SectionItem
            {
                Section = ProjectSections.Reports,
                ImageSource = "reports.png",
                Text = AppResources.Report
            });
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
        /// Whether the legacy layout has anything in the given sections; it has no documents.
        /// </summary>
        internal static bool HasSections(ProjectSections sections)
        {
            return (sections & (ProjectSections.Measurements | ProjectSections.Reports)) != 0;
        }

        /// <summary>
        /// Pushes the page of one legacy section: the batches page on the "Batches" dummy project,
        /// or the files page on "Saved Reports", where PDF and editable reports may be imported.
        /// The projects page uses this too when only one section is offered.
        /// </summary>
        internal static Task OpenSection(IPageModelCoreMethods coreMethods, string indexedRoot, ProjectSections section,
            FileAction action, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            if (section == ProjectSections.Reports)
            {
                return coreMethods.PushPageModel<FilesPageModel, FilesPageModelParameter>(
                    new FilesPageModelParameter(
                        IndexedPaths.SavedReports,
                        action,
                        false,
                        null,
                        filteredTypes,
                        AppResources.Report,
                        IndexedPaths.SavedReports,
                        new HashSet<IndexedType> { IndexedType.PdfFile, IndexedType.EdfFile }));
            }

            var legacyProject = new Project(indexedRoot, IndexedPaths.Batches, true);
            return coreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(
                new BatchesPageModelParameter(legacyProject, "", action, false, null, filteredTypes, expandAll, ProjectSections.All));
        }

        /// <summary>
        /// While a copy, move or save is under way, "here" on this page is the "Batches" folder.
        /// </summary>
        private void SetCurrentPath()
        {
            if (HasFileAction)
            {
                _fileOperationService.CurrentPath = IndexedPaths.Batches;
            }
        }

        public class SectionItem
        {
            public string ImageSource { get; set; }

            public ProjectSections Section { get; set; }

            public string Text { get; set; }
        }
    }

    public class LegacySectionsPageModelParameter
    {
        /// <summary>
        /// The file action the section pages carry on and, passed on to them, the types to list
        /// (null for all) and whether to expand every group.
        /// </summary>
        public LegacySectionsPageModelParameter(FileAction action, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            Action = action;
            FilteredTypes = filteredTypes;
            ExpandAll = expandAll;
        }

        public FileAction Action { get; }

        public bool ExpandAll { get; }

        public HashSet<IndexedType> FilteredTypes { get; }
    }
}
