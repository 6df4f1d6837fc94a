using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Lets the user choose which projects the projects list shows: all of them, only those kept on
    /// the device or only those synchronised with the cloud. The choice is written to
    /// ISettingsService.ProjectDisplay when the page closes.
    /// </summary>
    public class DisplayedProjectsPageModel : FreshBasePageModel<DisplayedProjectsPageModelParameter>
    {
        private ISettingsService _settingsService;
        private ObservableCollection<DisplayedProjectTypeItem> _displayedProjectTypes = new ObservableCollection<DisplayedProjectTypeItem>();
        private DisplayedProjectTypeItem _selectedItem;

        public DisplayedProjectsPageModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public ObservableCollection<DisplayedProjectTypeItem> DisplayedProjectTypes
        {
            get => _displayedProjectTypes;
            set
            {
                if (Equals(_displayedProjectTypes, value))
                {
                    return;
                }

                _displayedProjectTypes = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Always reads null, so the list shows no highlighted row and the check mark marks the
        /// current choice. Picking a row checks it and closes the page.
        /// </summary>
        public DisplayedProjectTypeItem SelectedItem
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

        public override void Init(DisplayedProjectsPageModelParameter parameter)
        {
            base.Init(parameter);

            var current = _settingsService.ProjectDisplay;
            foreach (ProjectDisplayOptions projectDisplay in Enum.GetValues(typeof(ProjectDisplayOptions)))
            {
                DisplayedProjectTypes.Add(new DisplayedProjectTypeItem
                {
                    ProjectDisplay = projectDisplay,
                    Name = projectDisplay.GetDescription(),
                    Checked = projectDisplay == current
                });
            }

            // Set on the field so opening the page does not close it again.
            _selectedItem = DisplayedProjectTypes.FirstOrDefault(x => x.Checked);
        }

        /// <summary>
        /// The setting is written on close, so leaving with back keeps the stored choice.
        /// </summary>
        protected override async Task Closed()
        {
            if (_selectedItem != null)
            {
                _settingsService.ProjectDisplay = _selectedItem.ProjectDisplay;
            }

            await base.Closed();
        }

        public class DisplayedProjectTypeItem : INotifyPropertyChanged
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

            public ProjectDisplayOptions ProjectDisplay { get; set; }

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
    /// Carries no data; the page reads the current choice from the settings.
    /// </summary>
    public class DisplayedProjectsPageModelParameter
    {
        public DisplayedProjectsPageModelParameter()
        {
        }
    }
}
