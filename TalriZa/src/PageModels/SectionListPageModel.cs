using System.Collections.ObjectModel;
using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    /// <summary>
    /// A page listing sections of type TItem, each of which SectionItemSelectedCommand opens.
    /// </summary>
    public abstract class SectionListPageModel<TParameter, TItem> : FreshBasePageModel<TParameter>
        where TItem : class
    {
        private ObservableCollection<TItem> _sections = new ObservableCollection<TItem>();
        private TItem _selectedSectionItem;

        public abstract IRelayCommand<TItem> SectionItemSelectedCommand { get; }

        public ObservableCollection<TItem> Sections
        {
            get => _sections;
            set
            {
                if (Equals(_sections, value))
                {
                    return;
                }

                _sections = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the list selection: picking a row opens its section, then the selection is
        /// cleared so the same row can be picked again on return.
        /// </summary>
        public TItem SelectedSectionItem
        {
            get => _selectedSectionItem;
            set
            {
                if (Equals(_selectedSectionItem, value))
                {
                    return;
                }

                _selectedSectionItem = value;
                RaisePropertyChanged();
                if (_selectedSectionItem != null)
                {
                    SectionItemSelectedCommand.Execute(value);
                }

                _selectedSectionItem = null;
                RaisePropertyChanged();
            }
        }
    }
}
