using System;
using System.Collections.ObjectModel;
using System.Linq;
using TalriZa.Extensions;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Lets the user choose which projects the projects list shows: all of them, only those kept on
    /// the device or only those synchronised with the cloud. The choice is written to
    /// ISettingsService.ProjectDisplay when the page closes.
    /// </summary>
    public class DisplayedProjectsPageModel : ChoicePageModel<DisplayedProjectsPageModelParameter, ProjectDisplayOptions>
    {
        private ISettingsService _settingsService;

        public DisplayedProjectsPageModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public ObservableCollection<ChoiceItem> DisplayedProjectTypes => Choices;

        public override void Init(DisplayedProjectsPageModelParameter parameter)
        {
            base.Init(parameter);

            AddChoices(Enum.GetValues(typeof(ProjectDisplayOptions)).Cast<ProjectDisplayOptions>(), x => x.GetDescription(), _settingsService.ProjectDisplay);
        }

        protected override void Store(ProjectDisplayOptions value)
        {
            _settingsService.ProjectDisplay = value;
        }
    }

    /// <summary>
    /// Carries no data; the page reads the current choice from the settings.
    /// </summary>
    public class DisplayedProjectsPageModelParameter
    {
        public DisplayedProjectsPageModelParameter()
        {
        }
    }
}
