using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Page model for changing unit settings
    /// </summary>
    public class UnitSelectionPageModel : FreshBasePageModel<UnitSelectionPageModelParameter>
    {
        string _description;
        UnitItem _selectedItem;
        ISettingsService _settingsService;
        BaseUnits _units;
        ObservableCollection<UnitItem> _listUnits = new ObservableCollection<UnitItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TalriZa.PageModels.UnitSelectionPageModel"/> class.
        /// </summary>
        public UnitSelectionPageModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description => _description;

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public UnitItem SelectedItem
        {
            // The getter always returns null so the list never shows a highlighted row and the
            // same row can be tapped again; the check mark shows the current unit instead.
            get => null;
            set
            {
                // Selecting the row that is already current does nothing, so the page stays open
                // and nothing is saved twice.
                if (Equals(_selectedItem, value))
                    return;

                // A null value, such as a list clearing its own selection, is ignored so the
                // current unit is never lost.
                if (value != null && _selectedItem != value)
                {
                    // Only one item is ever checked: the previous choice is unchecked before the
                    // new one is stored.
                    if (_selectedItem != null)
                        _selectedItem.Checked = false;

                    _selectedItem = value;
                    RaisePropertyChanged();

                    if (_selectedItem != null)
                    {
                        _selectedItem.Checked = true;
                        // Picking a unit closes the page at once; the choice is saved in Closed,
                        // not here.
                        CoreMethods.PopPageModel(false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the units.
        /// </summary>
        /// <value>The units.</value>
        public ObservableCollection<UnitItem> Units
        {
            get => _listUnits;
            set
            {
                if (Equals(_listUnits, value))
                    return;

                _listUnits = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Init the specified parameter.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        public override void Init(UnitSelectionPageModelParameter parameter)
        {
            base.Init(parameter);

            _description = parameter.Description;
            _units = parameter.Units;

            // Each display unit type is created once only to read its long name for the list.
            foreach (var unit in _units.GetDisplayUnits())
            {
                Units.Add(new UnitItem
                {
                    Unit = unit,
                    Name = (Activator.CreateInstance(unit) as BaseUnit).LongName,
                    Checked = _units.DisplayUnit.GetType() == unit
                });
            }

            // SingleOrDefault throws if more than one unit type matches the current display unit;
            // with none it leaves the selection null and Closed saves nothing.
            _selectedItem = Units.Where(x => x.Checked).SingleOrDefault();
        }

        /// <summary>
        /// Closed this instance.
        /// </summary>
        protected override async Task Closed()
        {
            // Saving happens on close, so leaving without a pick keeps the existing unit, which is
            // the preselected item.
            if (_selectedItem != null)
                _settingsService.SetCurrentUnit(_units, _selectedItem.Unit);

            // The setting is written before the base close runs, so the settings page sees the new
            // unit when it is activated again.
            await base.Closed();
        }

        /// <summary>
        /// Unit item.
        /// </summary>
        public class UnitItem : INotifyPropertyChanged
        {
            bool _checked;
            string _name;
            System.Type _unit;

            /// <summary>
            /// Occurs when a property value changes.
            /// </summary>
            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="TalriZa.PageModels.UnitSelectionPageModel+UnitItem"/> is checked.
            /// </summary>
            /// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
            public bool Checked
            {
                get => _checked;
                set
                {
                    if (_checked == value)
                        return;

                    _checked = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>The name.</value>
            public string Name
            {
                get => _name;
                set
                {
                    if (string.Equals(_name, value))
                        return;

                    _name = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Gets or sets the unit.
            /// </summary>
            /// <value>The unit.</value>
            public System.Type Unit
            {
                get => _unit;
                set
                {
                    if (Equals(_unit, value))
                        return;

                    _unit = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Raises the property changed event.
            /// </summary>
            /// <param name="propertyName">Property name.</param>
            public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                // CallerMemberName fills in the calling property name, so setters call this
                // without arguments.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Parameter for unit selection page model.
    /// </summary>
    public class UnitSelectionPageModelParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TalriZa.PageModels.UnitSelectionPageModelParameter"/> class.
        /// </summary>
        /// <param name="units">Units.</param>
        /// <param name="description">Description.</param>
        public UnitSelectionPageModelParameter(BaseUnits units, string description)
        {
            // The unit set is passed by reference, so the chosen unit is applied to the same
            // instance the settings page displays.
            Units = units;
            Description = description;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; }

        /// <summary>
        /// Gets the units.
        /// </summary>
        /// <value>The units.</value>
        public BaseUnits Units { get; }
    }
}
