using System;
using System.Collections.ObjectModel;
using System.Linq;
using TalriZa.Extensions;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Lets the user choose what an Excel export holds (all data or just the readings). The choice
    /// is written to ISettingsService.ExportType when the page closes.
    /// </summary>
    public class ExportTypesPageModel : ChoicePageModel<ExportTypesPageModelParameter, ExportType>
    {
        private ISettingsService _settingsService;

        public ExportTypesPageModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public ObservableCollection<ChoiceItem> ExportTypes => Choices;

        public override void Init(ExportTypesPageModelParameter parameter)
        {
            base.Init(parameter);

            AddChoices(Enum.GetValues(typeof(ExportType)).Cast<ExportType>(), x => x.GetDescription(), _settingsService.ExportType);
        }

        protected override void Store(ExportType value)
        {
            _settingsService.ExportType = value;
        }
    }

    /// <summary>
    /// Carries no data; the page reads the current type from the settings.
    /// </summary>
    public class ExportTypesPageModelParameter
    {
        public ExportTypesPageModelParameter()
        {
        }
    }
}
