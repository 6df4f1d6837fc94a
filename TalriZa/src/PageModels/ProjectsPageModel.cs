using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The list of projects from the index, filtered by the "displayed projects" setting, with the
    /// legacy "Batches" layout as an extra entry while legacy mode is on. Tapping a project goes on
    /// to its sections, or straight to the only section when just one is offered, carrying on the
    /// file action it was opened with (browse, download, create, copy, move, save or select a
    /// file), the types to list and the expand-all setting. When only browsing, projects can be
    /// created, edited through their information button, and selected for deletion.
    /// </summary>
    public class ProjectsPageModel : FreshBasePageModel<ProjectsPageModelParameter>
    {
        private IFileOperationService _fileOperationService;
        private IIndexingService _indexingService;
        private IModelService _modelService;
        private ISettingsService _settingsService;
        private bool _expandAll;
        private FileAction _fileAction;
        private HashSet<IndexedType> _filteredTypes;
        private int _indexingUpdateHandle;
        private ObservableCollectionFast<ProjectItem> _projects = new ObservableCollectionFast<ProjectItem>();
        private ProjectSections _sections;

        public ProjectsPageModel(IIndexingService indexingService, IModelService modelService,
            ISettingsService settingsService, IFileOperationService fileOperationService)
        {
            _indexingService = indexingService;
            _modelService = modelService;
            _settingsService = settingsService;
            _fileOperationService = fileOperationService;
        }

        public IRelayCommand CancelCopyMoveCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

        public IRelayCommand ClearSelectionCommand => AddCommand(() =>
        {
            IsSelectable = false;
        }, () => IsProcessingInput && IsSelectable && !HasFileAction);

        /// <summary>
        /// Deletes the selected projects with everything in them, after asking.
        /// </summary>
        public IRelayCommand DeleteCommand => AddAsyncCommand(async () =>
        {
            var selected = SelectedProjects;
            bool delete;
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
                foreach (var project in selected)
                {
                    _fileOperationService.Paths.Add(project.IndexedRelativePath);
                }

                IsSelectable = false;
                ShowBusyDelayed = true;
                try
                {
                    await _fileOperationService.ExecuteAction(FileAction.Delete);
                    await GetProjects();
                }
                finally
                {
                    ShowBusyDelayed = false;
                }
            }
        }, () => IsProcessingInput && HasSelected);

        /// <summary>
        /// True while the page is part of a picker (copy, move, save, download, create or select);
        /// the projects then cannot be edited, created or selected.
        /// </summary>
        public bool HasFileAction => ProjectSectionsPageModel.HasAction(_fileAction);

        public bool HasSelected => SelectedCount > 0;

        /// <summary>
        /// The page is in selection mode while the projects show check boxes. Setting it shows or
        /// hides them and clears every selection; the legacy entry is never selectable.
        /// </summary>
        public bool IsSelectable
        {
            get => Projects.Any(x => x.IsCheckable);
            set
            {
                if (IsSelectable == value)
                {
                    return;
                }

                Projects.Where(x => !x.IsLegacy).Iterate(x => { x.IsCheckable = value; x.Selected = false; });
                UpdateSelected();
            }
        }

        public IRelayCommand NewCommand => AddAsyncCommand(async () =>
        {
            await OpenProjectDetails(null);
        }, () => IsProcessingInput && !IsSelectable && !HasFileAction);

        /// <summary>
        /// Opens the details of a project to edit its name, labels and cloud setting.
        /// </summary>
        public IRelayCommand<ProjectItem> ProjectInfoCommand => AddAsyncCommand<ProjectItem>(async item =>
        {
            await OpenProjectDetails(item.Name);
        }, item => IsProcessingInput && item != null && !item.IsLegacy && !HasFileAction);

        /// <summary>
        /// In selection mode a tap checks or unchecks the project. Otherwise it opens the project's
        /// sections, or the only section offered.
        /// </summary>
        public IRelayCommand<ProjectItem> ProjectItemSelectedCommand => AddAsyncCommand<ProjectItem>(async item =>
        {
            if (IsSelectable)
            {
                if (!item.IsLegacy)
                {
                    item.Selected = !item.Selected;
                }

                return;
            }

            var singleSection = _sections.FlagCount() == 1;
            if (item.IsLegacy)
            {
                if (singleSection)
                {
                    await LegacySectionsPageModel.OpenSection(CoreMethods, _indexingService.IndexedRoot, _sections,
                        _fileAction, _filteredTypes, _expandAll);
                }
                else
                {
                    await CoreMethods.PushPageModel<LegacySectionsPageModel, LegacySectionsPageModelParameter>(
                        new LegacySectionsPageModelParameter(_fileAction, _filteredTypes, _expandAll));
                }
            }
            else
            {
                var project = await Task.Run(() => _modelService.GetProject(item.Name));
                if (singleSection)
                {
                    await ProjectSectionsPageModel.OpenSection(CoreMethods, project, _sections, _fileAction,
                        _sections, _filteredTypes, _expandAll);
                }
                else
                {
                    await CoreMethods.PushPageModel<ProjectSectionsPageModel, ProjectSectionsPageModelParameter>(
                        new ProjectSectionsPageModelParameter(project, _fileAction, _sections, _filteredTypes, _expandAll));
                }
            }
        }, item => IsProcessingInput && item != null);

        public ObservableCollectionFast<ProjectItem> Projects
        {
            get => _projects;
            set
            {
                if (Equals(_projects, value))
                {
                    return;
                }

                _projects = value;
                RaisePropertyChanged();
                UpdateSelected();
            }
        }

        public IRelayCommand SelectAllCommand => AddCommand(() =>
        {
            Projects.Where(x => !x.IsLegacy).Iterate(x => { x.IsCheckable = true; x.Selected = true; });
            UpdateSelected();
        }, () => IsProcessingInput && !HasFileAction);

        public IRelayCommand SelectCommand => AddCommand(() =>
        {
            IsSelectable = true;
        }, () => IsProcessingInput && !IsSelectable && !HasFileAction);

        public int SelectedCount => SelectedProjects.Count;

        public string SelectedItems
        {
            get
            {
                var count = SelectedCount;
                if (count == 0)
                {
                    return "";
                }

                return count == 1 ? AppResources.OneItem : string.Format(AppResources.XItems, count);
            }
        }

        public IReadOnlyList<ProjectItem> SelectedProjects => Projects.Where(x => x.Selected).ToList().AsReadOnly();

        /// <summary>
        /// A long press puts the page in selection mode with only the pressed project checked.
        /// </summary>
        public IRelayCommand<ProjectItem> SingleItemSelectCommand => AddCommand<ProjectItem>(item =>
        {
            IsSelectable = true;
            item.Selected = true;
        }, item => item != null && !item.IsLegacy && !IsSelectable && !HasFileAction);

        public string Title => AppResources.Projects;

        public override void Init(ProjectsPageModelParameter parameter)
        {
            base.Init(parameter);

            _fileAction = parameter.Action;
            _sections = parameter.Sections;
            _filteredTypes = parameter.FilteredTypes;
            _expandAll = parameter.ExpandAll;
        }

        /// <summary>
        /// Reloads the list on every return to the page, since a project may have been created,
        /// renamed or deleted meanwhile.
        /// </summary>
        protected override async Task Activated()
        {
            await base.Activated();
            await Reload();

            // The help overlay is delayed so the page can finish appearing first. The setting is
            // cleared so the overlay is shown only once.
            await Task.Delay(500);
            if (_settingsService.ShowProjectsScreenHelp)
            {
                CoreMethods.OverlayPageModel<ProjectsGuidePageModel, ProjectsGuidePageModelParameter>(
                    new ProjectsGuidePageModelParameter());
                _settingsService.ShowProjectsScreenHelp = false;
            }
        }

        protected override async Task Closed()
        {
            _indexingService.UnRegisterForUpdate(_indexingUpdateHandle);
            await base.Closed();
        }

        /// <summary>
        /// Loads the list when the page is first shown and follows the index from then on; the
        /// registration is released in Closed.
        /// </summary>
        protected override async Task Opened()
        {
            await base.Opened();

            _indexingUpdateHandle = _indexingService.RegisterForUpdates(IndexedPaths.Projects, HandleIndexingUpdate);
            await Reload();
        }

        private void ClearIfNoneSelected()
        {
            if (SelectedCount == 0)
            {
                ClearSelectionCommand.Execute(null);
            }
        }

        /// <summary>
        /// Rebuilds the list from the index: the legacy entry first (in legacy mode, and when the
        /// sections offered include one it has), then the projects the display setting allows,
        /// sorted by name so that "Project 2" comes before "Project 10".
        /// </summary>
        private async Task GetProjects()
        {
            var indexed = await Task.Run(() => _indexingService.GetIndexed<ProjectIndexed>(IndexedPaths.Projects, false, false));

            var display = _settingsService.ProjectDisplay;
            var shown = indexed.Where(x => display == ProjectDisplayOptions.All ||
                                           (display == ProjectDisplayOptions.Cloud && x.CloudSynchronise) ||
                                           (display == ProjectDisplayOptions.Local && !x.CloudSynchronise))
                .OrderBy(x => x.Name, new AlphanumComparator());

            var items = new List<ProjectItem>();
            if (_settingsService.LegacyMode && LegacySectionsPageModel.HasSections(_sections))
            {
                items.Add(new ProjectItem(this)
                {
                    Text = AppResources.Legacy,
                    Name = IndexedPaths.Batches,
                    IndexedRelativePath = IndexedPaths.Batches,
                    IsLegacy = true
                });
            }

            foreach (var project in shown)
            {
                var item = new ProjectItem(this)
                {
                    Text = project.Name,
                    Name = project.Name,
                    IndexedRelativePath = project.FilePath,
                    CloudSynchronise = project.CloudSynchronise
                };

                // The index holds only the labels that are switched on, in order; they fill the
                // row's label lines from the top.
                for (var i = 0; i < project.Labels.Count && i < item.Labels.Count; i++)
                {
                    item.Labels[i].Enabled = true;
                    item.Labels[i].Header = project.Labels[i].Description;
                    item.Labels[i].Value = project.Labels[i].Value;
                }

                items.Add(item);
            }

            Projects.Reset(items);
            UpdateSelected();
        }

        /// <summary>
        /// Called by the index for changes under the projects folder. The busy indicator shows only
        /// while the page takes input, so reloads of a covered page do not flash it.
        /// </summary>
        private async void HandleIndexingUpdate()
        {
            var isVisible = IsProcessingInput;
            if (isVisible)
            {
                ShowBusyDelayed = true;
            }

            await GetProjects();

            if (isVisible)
            {
                ShowBusyDelayed = false;
            }
        }

        /// <summary>
        /// The project details open in a modal stack of their own; a null name creates a project.
        /// </summary>
        private async Task OpenProjectDetails(string name)
        {
            var navigationContainer = new FreshNavigationContainer<ProjectDetailsPageModel, ProjectDetailsPageModelParameter>(
                FreshIOC.Container.Resolve<ProjectDetailsPageModel>(), ColorHelper.GaltadexOrange,
                new ProjectDetailsPageModelParameter(name), "ProjectDetails");
            await CoreMethods.PushNewNavigationServiceModal(navigationContainer);
        }

        /// <summary>
        /// Rebuilds the list, keeping checked the projects that were checked before.
        /// </summary>
        private async Task Reload()
        {
            ShowBusyDelayed = true;
            try
            {
                var selected = SelectedProjects.Select(x => x.IndexedRelativePath).ToList();
                await GetProjects();

                var count = 0;
                foreach (var item in Projects)
                {
                    if (selected.Contains(item.IndexedRelativePath))
                    {
                        item.Selected = true;
                        count++;
                    }
                }

                foreach (var item in Projects.Where(x => !x.IsLegacy))
                {
                    item.IsCheckable = count > 0;
                }
            }
            finally
            {
                ShowBusyDelayed = false;
            }

            UpdateSelected();
        }

        private void UpdateSelected()
        {
            RaisePropertyChanged(nameof(SelectedProjects));
            RaisePropertyChanged(nameof(SelectedCount));
            RaisePropertyChanged(nameof(SelectedItems));
            RaisePropertyChanged(nameof(HasSelected));
            RaisePropertyChanged(nameof(IsSelectable));
            ClearSelectionCommand.RaiseCanExecuteChanged();
            SelectCommand.RaiseCanExecuteChanged();
            NewCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// One row of the list: a project, or the legacy "Batches" layout.
        /// </summary>
        public class ProjectItem : INotifyPropertyChanged
        {
            private ProjectsPageModel _pageModel;
            private bool _isCheckable;
            private bool _selected;

            public ProjectItem(ProjectsPageModel pageModel)
            {
                _pageModel = pageModel;
                for (var i = 0; i < Project.MaxProjectLabels; i++)
                {
                    Labels.Add(new LabelItem());
                }
            }

            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            public bool CloudSynchronise { get; set; }

            /// <summary>
            /// The project's folder, relative to the indexed root.
            /// </summary>
            public string IndexedRelativePath { get; set; }

            public bool IsCheckable
            {
                get => _isCheckable;
                set
                {
                    if (_isCheckable == value)
                    {
                        return;
                    }

                    _isCheckable = value;
                    OnPropertyChanged(nameof(IsCheckable));
                }
            }

            public bool IsLegacy { get; set; }

            /// <summary>
            /// One line per project label; a line whose label is not used is not Enabled.
            /// </summary>
            public List<LabelItem> Labels { get; } = new List<LabelItem>();

            /// <summary>
            /// The project's name, as the model service knows it.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Each change tells the page, which leaves selection mode once nothing is checked.
            /// </summary>
            public bool Selected
            {
                get => _selected;
                set
                {
                    if (_selected == value)
                    {
                        return;
                    }

                    _selected = value;
                    OnPropertyChanged(nameof(Selected));
                    _pageModel.ClearIfNoneSelected();
                    _pageModel.UpdateSelected();
                }
            }

            public string Text { get; set; }

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public class LabelItem
        {
            public bool Enabled { get; set; }

            public string Header { get; set; }

            public string Value { get; set; }
        }
    }

    public class ProjectsPageModelParameter
    {
        /// <summary>
        /// The file action the project pages carry on, the project sections to offer and, passed
        /// on to the batches pages, the types to list (null for all) and whether to expand every
        /// group.
        /// </summary>
        public ProjectsPageModelParameter(FileAction action, ProjectSections sections,
            HashSet<IndexedType> filteredTypes = null, bool expandAll = false)
        {
            Action = action;
            Sections = sections;
            FilteredTypes = filteredTypes;
            ExpandAll = expandAll;
        }

        public FileAction Action { get; }

        public bool ExpandAll { get; }

        public HashSet<IndexedType> FilteredTypes { get; }

        public ProjectSections Sections { get; }
    }
}
