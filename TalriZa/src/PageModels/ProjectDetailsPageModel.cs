/*
 * Edits an existing project or creates a new one. Init stores the incoming name, and Opened then
 * loads the project on a background thread, records its starting state and copies its name and
 * sync flag into bindable properties. Edits to ProjectName revalidate the name and refresh whether
 * Done can run. Done saves by renaming and then syncing before closing the page. Cancel asks for
 * confirmation only when something has changed.
 */
using System;
using System.Threading.Tasks;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    public class ProjectDetailsPageModel : FreshBasePageModel<ProjectDetailsPageModelParameter>
    {
        /// <summary>
        /// Snapshot of the project's state taken at load time; Cancel compares it with the current
        /// state to detect unsaved edits.
        /// </summary>
        private Project.StateStruct _initialState;

        private IModelService _modelService;

        /// <summary>
        /// Name passed in through Init; null means a new project is being created (see IsNew).
        /// </summary>
        private string _name;

        /// <summary>
        /// Starts empty so ProjectNameInvalid short-circuits on the empty check and never reads
        /// _project before it has been loaded.
        /// </summary>
        private string _projectName = "";

        private Project _project;

        private bool _cloudSynchroniseEnabled;

        public ProjectDetailsPageModel(IModelService projectService)
        {
            _modelService = projectService;
        }

        public IRelayCommand CancelCommand =>
            AddAsyncCommand(async () =>
            {
                var confirmed = true;
                // For a new project, _name is null and never equals _projectName, so Cancel always
                // prompts.
                if ((_initialState != _project.State) || (_name != _projectName))
                {
                    confirmed = await CoreMethods.DisplayAlert(AppResources.Abandon, AppResources.DoYouWishToAbandonChangesToProject, AppResources.Yes, AppResources.No);
                }

                if (confirmed)
                {
                    await CoreMethods.PopPageModel(true);
                }
            }, () => IsProcessingInput);

        public bool CloudSynchroniseEnabled
        {
            get => _cloudSynchroniseEnabled;
            set
            {
                if (_cloudSynchroniseEnabled == value)
                {
                    return;
                }
                _cloudSynchroniseEnabled = value;
                RaisePropertyChanged(nameof(CloudSynchroniseEnabled));
            }
        }

        public IRelayCommand DoneCommand =>
            AddAsyncCommand(async () =>
                {
                    await SaveToModel();
                    await CoreMethods.PopPageModel(true);
                },
                () => IsProcessingInput && !ProjectNameInvalid);

        public bool IsNew => _name == null;

        public string ProjectName
        {
            get => _projectName;
            set
            {
                if (String.Equals(_projectName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _projectName = value;
                // ProjectNameInvalid and Done's can-execute state depend on ProjectName, so both
                // are refreshed on every change.
                RaisePropertyChanged(nameof(ProjectNameInvalid));
                RaisePropertyChanged(nameof(DoneCommand));
                RaisePropertyChanged(nameof(ProjectName));
                DoneCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ProjectNameInvalid
        {
            get
            {
                var trimmedProjectName = ProjectName?.Trim();
                // The name is invalid if it is empty after trimming, if MakeValidFileName alters
                // it, or if another project already uses it. For example, with an existing project
                // "Alpha", entering "alpha " trims to "alpha", which matches the current name
                // ignoring case, so the existence check is skipped.
                return string.IsNullOrEmpty(trimmedProjectName)
                    || (PathHelper.MakeValidFileName(trimmedProjectName) != trimmedProjectName)
                    || (!_project.Name.Equals(trimmedProjectName, StringComparison.CurrentCultureIgnoreCase) && _modelService.ProjectExists(trimmedProjectName));
            }
        }

        public IRelayCommand ViewBatchLabelsCommand =>
            AddAsyncCommand(async () => await CoreMethods.PushPageModel<ProjectBatchLabelsPageModel, ProjectBatchLabelsPageModelParameter>(new ProjectBatchLabelsPageModelParameter(_project), false, true), () => IsProcessingInput);

        public IRelayCommand ViewProjectLabelsCommand =>
            AddAsyncCommand(async () => await CoreMethods.PushPageModel<ProjectLabelsPageModel, ProjectLabelsPageModelParameter>(new ProjectLabelsPageModelParameter(_project), false, true), () => IsProcessingInput);

        public override void Init(ProjectDetailsPageModelParameter parameter)
        {
            base.Init(parameter);

            _name = parameter.Name;
        }

        protected override async Task Opened()
        {
            await base.Opened();

            await GetProject(_name);
        }

        private async Task GetProject(string name)
        {
            // The finally block clears the busy flag even if loading throws.
            ShowBusyDelayed = true;

            try
            {
                if (IsNew)
                {
                    // A new project starts with an empty name, so Done stays disabled until a name
                    // is typed.
                    _project = await Task.Run(() => _modelService.NewProject(""));
                }
                else
                {
                    _project = await Task.Run(() => _modelService.GetProject(name));
                }

                // The state is captured before the properties are set from the project.
                _initialState = _project.State;
                ProjectName = _project.Name;
                CloudSynchroniseEnabled = _project.CloudSynchronize;
            }
            finally
            {
                ShowBusyDelayed = false;
            }
        }

        private async Task SaveToModel()
        {
            ShowBusyDelayed = true;

            try
            {
                _project.CloudSynchronize = CloudSynchroniseEnabled;
                try
                {
                    // A rename failure is shown as an alert, but the sync still runs afterwards
                    // and Done then closes the page.
                    await Task.Run(() => _modelService.RenameProject(_project, ProjectName.Trim()));
                }
                catch (Exception ex)
                {
                    // The busy flag is cleared before the error alert is displayed.
                    ShowBusyDelayed = false;
                    await CoreMethods.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
                }

                await Task.Run(() => _modelService.SyncProject(_project, true));
            }
            finally
            {
                ShowBusyDelayed = false;
            }
        }
    }
}
