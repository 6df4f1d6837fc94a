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
    /// Lets the user choose what an Excel export holds (all data or just the readings). The choice
    /// is written to ISettingsService.ExportType when the page closes.
    /// </summary>
    public class ExportTypesPageModel : FreshBasePageModel<ExportTypesPageModelParameter>
    {
        private ISettingsService _settingsService;
        private ObservableCollection<ExportTypeItem> _exportTypes = new ObservableCollection<ExportTypeItem>();
        private ExportTypeItem _selectedItem;

        public ExportTypesPageModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public ObservableCollection<ExportTypeItem> ExportTypes
        {
            get => _exportTypes;
            set
            {
                if (Equals(_exportTypes, value))
                {
                    return;
                }

                _exportTypes = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Always reads null, so the list shows no highlighted row and the check mark marks the
        /// current type. Picking a row checks it and closes the page.
        /// </summary>
        public ExportTypeItem SelectedItem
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

        public override void Init(ExportTypesPageModelParameter parameter)
        {
            base.Init(parameter);

            var current = _settingsService.ExportType;
            foreach (ExportType exportType in Enum.GetValues(typeof(ExportType)))
            {
                ExportTypes.Add(new ExportTypeItem
                {
                    ExportType = exportType,
                    Name = exportType.GetDescription(),
                    Checked = exportType == current
                });
            }

            // Set on the field so opening the page does not close it again.
            _selectedItem = ExportTypes.FirstOrDefault(x => x.Checked);
        }

        /// <summary>
        /// The setting is written on close, so leaving with back keeps the stored type.
        /// </summary>
        protected override async Task Closed()
        {
            if (_selectedItem != null)
            {
                _settingsService.ExportType = _selectedItem.ExportType;
            }

            await base.Closed();
        }

        public class ExportTypeItem : INotifyPropertyChanged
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

            public ExportType ExportType { get; set; }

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
    /// Carries no data; the page reads the current type from the settings.
    /// </summary>
    public class ExportTypesPageModelParameter
    {
        public ExportTypesPageModelParameter()
        {
        }
    }
}
