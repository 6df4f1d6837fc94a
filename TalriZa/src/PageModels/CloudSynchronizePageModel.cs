using System.Collections.Generic;
using System.Collections.ObjectModel;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Lets the user choose how often the main menu's cloud timer synchronises once it has found
    /// changes, or turn automatic synchronisation off. The interval is written to
    /// ISettingsService.CloudSyncMinutes when the page closes; 0 means off.
    /// </summary>
    public class CloudSynchronizePageModel : ChoicePageModel<CloudSynchronizePageModelParameter, int>
    {
        /// <summary>
        /// The intervals offered, in minutes; 0 turns automatic synchronisation off.
        /// </summary>
        private static readonly int[] IntervalMinutes = { 0, 5, 10, 15, 30, 60 };

        private ISettingsService _settingsService;

        public CloudSynchronizePageModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public ObservableCollection<ChoiceItem> Times => Choices;

        public override void Init(CloudSynchronizePageModelParameter parameter)
        {
            base.Init(parameter);

            var current = _settingsService.CloudSyncMinutes;

            // A stored interval that is not one of those offered is listed too, so the page always
            // shows what the settings page reports.
            var minutes = new List<int>(IntervalMinutes);
            if (!minutes.Contains(current))
            {
                minutes.Add(current);
                minutes.Sort();
            }

            AddChoices(minutes, x => x == 0 ? AppResources.Disabled : string.Format(AppResources.XMinutes, x), current);
        }

        protected override void Store(int value)
        {
            _settingsService.CloudSyncMinutes = value;
        }
    }

    /// <summary>
    /// Carries no data; the page reads the current interval from the settings.
    /// </summary>
    public class CloudSynchronizePageModelParameter
    {
        public CloudSynchronizePageModelParameter()
        {
        }
    }
}
