using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Lets the user choose how often the main menu's cloud timer synchronises once it has found
    /// changes, or turn automatic synchronisation off. The interval is written to
    /// ISettingsService.CloudSyncMinutes when the page closes; 0 means off.
    /// </summary>
    public class CloudSynchronizePageModel : FreshBasePageModel<CloudSynchronizePageModelParameter>
    {
        /// <summary>
        /// The intervals offered, in minutes; 0 turns automatic synchronisation off.
        /// </summary>
        private static readonly int[] IntervalMinutes = { 0, 5, 10, 15, 30, 60 };

        private ISettingsService _settingsService;
        private ObservableCollection<TimeItem> _times = new ObservableCollection<TimeItem>();
        private TimeItem _selectedItem;

        public CloudSynchronizePageModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public ObservableCollection<TimeItem> Times
        {
            get => _times;
            set
            {
                if (Equals(_times, value))
                {
                    return;
                }

                _times = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Always reads null, so the list shows no highlighted row and the check mark marks the
        /// current interval. Picking a row checks it and closes the page.
        /// </summary>
        public TimeItem SelectedItem
        {
            get => null;
            set
            {
                if (value == null || Equals(_selectedItem, value))
                {
                    return;
                }

                if (_selectedItem != null)
                {
                    _selectedItem.Checked = false;
                }

                _selectedItem = value;
                _selectedItem.Checked = true;
                RaisePropertyChanged();

                CoreMethods.PopPageModel(false);
            }
        }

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

            foreach (var value in minutes)
            {
                Times.Add(new TimeItem
                {
                    Minutes = value,
                    Name = value == 0 ? AppResources.Disabled : string.Format(AppResources.XMinutes, value),
                    Checked = value == current
                });
            }

            // Set on the field so opening the page does not close it again.
            _selectedItem = Times.FirstOrDefault(x => x.Checked);
        }

        /// <summary>
        /// The setting is written on close, so leaving with back keeps the stored interval.
        /// </summary>
        protected override async Task Closed()
        {
            if (_selectedItem != null)
            {
                _settingsService.CloudSyncMinutes = _selectedItem.Minutes;
            }

            await base.Closed();
        }

        public class TimeItem : INotifyPropertyChanged
        {
            private bool _checked;
            private string _name;

            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            public bool Checked
            {
                get => _checked;
                set
                {
                    if (_checked == value)
                    {
                        return;
                    }

                    _checked = value;
                    OnPropertyChanged();
                }
            }

            public int Minutes { get; set; }

            public string Name
            {
                get => _name;
                set
                {
                    if (string.Equals(_name, value))
                    {
                        return;
                    }

                    _name = value;
                    OnPropertyChanged();
                }
            }

            public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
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
