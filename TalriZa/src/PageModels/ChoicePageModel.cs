using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    /// <summary>
    /// A page that lists the values a setting can take with the stored one checked. Picking a row
    /// checks it and closes the page; the choice is stored when the page closes, so leaving with
    /// back keeps the stored value.
    /// </summary>
    public abstract class ChoicePageModel<TParameter, TValue> : FreshBasePageModel<TParameter>
    {
        private ChoiceItem _selectedItem;

        protected ObservableCollection<ChoiceItem> Choices { get; } = new ObservableCollection<ChoiceItem>();

        /// <summary>
        /// Always reads null, so the list shows no highlighted row and the check mark marks the
        /// current choice. Picking a row checks it and closes the page.
        /// </summary>
        public ChoiceItem SelectedItem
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

        /// <summary>
        /// Lists the values by their names, checking the one equal to current.
        /// </summary>
        protected void AddChoices(IEnumerable<TValue> values, Func<TValue, string> name, TValue current)
        {
            foreach (var value in values)
            {
                Choices.Add(new ChoiceItem
                {
                    Value = value,
                    Name = name(value),
                    Checked = EqualityComparer<TValue>.Default.Equals(value, current)
                });
            }

            // Set on the field so opening the page does not close it again.
            _selectedItem = Choices.FirstOrDefault(x => x.Checked);
        }

        protected abstract void Store(TValue value);

        protected override async Task Closed()
        {
            if (_selectedItem != null)
            {
                Store(_selectedItem.Value);
            }

            await base.Closed();
        }

        public class ChoiceItem : INotifyPropertyChanged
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

            public TValue Value { get; set; }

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
}
