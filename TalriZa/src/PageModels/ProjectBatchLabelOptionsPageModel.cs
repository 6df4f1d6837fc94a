/*
 * Edits the list of option strings that belongs to one label. Init copies the label's options into
 * OptionItem rows, the user adds, selects and deletes rows, and Closed writes the remaining row
 * values back into the label's Options list. Selection mode has no field of its own: it is derived
 * from whether any row is checkable, so the IsSelectable setter switches every row at once. Each
 * OptionItem keeps a reference to the page model, so a change to its Selected flag refreshes the
 * counts and command states and leaves selection mode once nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TalriZa.Extensions;
using Galtadex.Mobile;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    public class ProjectBatchLabelOptionsPageModel : FreshBasePageModel<ProjectBatchLabelOptionsPageModelParameter>
    {
        private ObservableCollection<OptionItem> _options = new ObservableCollection<OptionItem>();
        /// <summary>
        /// The label being edited. It is set in Init and read by Title and Closed, so those members
        /// depend on Init having run first.
        /// </summary>
        private ProjectBatchLabelsPageModel.LabelItem _label;

        public ProjectBatchLabelOptionsPageModel()
        {
            
        }

        public override void Init(ProjectBatchLabelOptionsPageModelParameter parameter)
        {
            base.Init(parameter);

            _label = parameter.Label;

            // Clearing first means a repeated Init replaces the rows instead of appending
            // duplicates.
            Options.Clear();

            foreach (string option in _label.Options)
            {
                // Rows start non-checkable, so the page opens outside selection mode.
                Options.Add(new OptionItem(this)
                {
                    Value = option,
                    IsCheckable = false
                });
            }
        }

        protected override async Task Closed()
        {
            // The label's list is replaced as a whole with the current row values in display
            // order, including blank rows. For example, options "A","B" with "B" deleted and one
            // new blank row added become "A","".
            _label.Options.Clear();

            foreach (OptionItem option in Options)
            {
                _label.Options.Add(option.Value);
            }

            await base.Closed();
        }

        public string Title => _label.Name;

        #region Commands

        /// <summary>
        /// Leaving selection mode through the IsSelectable setter also unchecks every row.
        /// </summary>
        public IRelayCommand ClearSelectionCommand => AddCommand(() => { IsSelectable = false; }, () => IsProcessingInput && IsSelectable);

        public IRelayCommand DeleteCommand => AddAsyncCommand(async () =>
        {
            // SelectedLabels builds a new list, so this snapshot is unaffected when the loop below
            // removes items from Options.
            IReadOnlyList<OptionItem> itemsToDelete = SelectedLabels;

            bool delete;

            // A single selected row gets a generic message. Several rows get the count instead,
            // e.g. 3 selected rows format DeleteXValues with 3.
            if (itemsToDelete.Count == 1)
            {
                delete = await CoreMethods.DisplayAlert(AppResources.Delete, string.Format(AppResources.XWillBeDeleted, AppResources.Value), AppResources.Delete, AppResources.Cancel);
            }
            else
            {
                delete = await CoreMethods.DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteXValues, itemsToDelete.Count), AppResources.Delete, AppResources.Cancel);
            }

            if (delete)
            {
                foreach (OptionItem item in itemsToDelete)
                {
                    Options.Remove(item);
                }

                // After the removal, selection mode is switched off, which also resets the flags
                // on the rows that remain.
                IsSelectable = false;

                UpdateSelected();
            }
        }, () => IsProcessingInput && HasSelected);

        public bool HasSelected => SelectedCount > 0;

        public bool IsSelectable
        {
            // This is true when at least one row is checkable, so an empty Options list always
            // reads as not selectable.
            get { return Options.Where(x => x.IsCheckable).Any(); }

            set
            {
                // The setter compares against the derived state, so setting the current mode again
                // skips the row reset and the notifications.
                if (IsSelectable == value) return;

                Options.Iterate(x =>
               {
                   x.IsCheckable = value;
                   // Both entering and leaving selection mode clear every row's selection, so
                   // selections never carry over between modes.
                   x.Selected = false;
               });

                UpdateSelected();

                RaisePropertyChanged(nameof(ClearSelectionCommand));
                RaisePropertyChanged(nameof(NewOptionCommand));
                RaisePropertyChanged(nameof(SelectAllCommand));
                RaisePropertyChanged(nameof(SelectCommand));
                RaisePropertyChanged(nameof(SingleItemSelectCommand));
                RaisePropertyChanged(nameof(IsSelectable));
            }
        }

        public IRelayCommand NewOptionCommand => AddCommand(() =>
        {
            // The new row starts with an empty Value, so ValueIsBlank is true, and it is neither
            // checkable nor selected.
            Options.Add(new OptionItem(this) { Value = "" });
       
            UpdateSelected();

        }, null);

        public ObservableCollection<OptionItem> Options
        {
            get { return _options; }

            set
            {
                // Equals here compares collection references, so assigning the same instance again
                // raises nothing.
                if (Equals(_options, value)) return;

                _options = value;
                RaisePropertyChanged(nameof(IsSelectable));
                RaisePropertyChanged(nameof(ClearSelectionCommand));
                RaisePropertyChanged(nameof(NewOptionCommand));
                RaisePropertyChanged(nameof(SelectAllCommand));
                RaisePropertyChanged(nameof(SelectCommand));
                RaisePropertyChanged(nameof(SingleItemSelectCommand));
                RaisePropertyChanged(nameof(SelectedLabels));
                RaisePropertyChanged(nameof(SelectedCount));
                RaisePropertyChanged(nameof(HasSelected));
                RaisePropertyChanged(nameof(DeleteCommand));
                RaisePropertyChanged(nameof(SelectedItems));
                RaisePropertyChanged(nameof(Options));
            }
        }

        /// <summary>
        /// Every row becomes checkable and selected, which enters selection mode if it was off.
        /// </summary>
        public IRelayCommand SelectAllCommand => AddCommand(() =>
        {
            Options.Iterate(x =>
            {
                x.IsCheckable = true;
                x.Selected = true;
            });

            UpdateSelected();

        }, () => IsProcessingInput);

        public IRelayCommand SelectCommand => AddCommand(() => { IsSelectable = true; }, () => IsProcessingInput && !IsSelectable);

        public int SelectedCount => SelectedLabels.Count;

        /// <summary>
        /// The text depends on the count: "" for 0, OneLabel for 1, and XLabels formatted with the
        /// count otherwise, e.g. 4.
        /// </summary>
        public string SelectedItems
        {
            get
            {
                int count = SelectedCount;

                if (count == 0)
                {
                    return "";
                }

                if (count == 1)
                {
                    return AppResources.OneLabel;
                }

                return string.Format(AppResources.XLabels, count);
            }
        }

        /// <summary>
        /// A fresh read-only list is built on each access, so callers receive a snapshot rather
        /// than a live view.
        /// </summary>
        public IReadOnlyList<OptionItem> SelectedLabels => Options.Where(x => x.Selected).ToList().AsReadOnly();

        /// <summary>
        /// The order of the steps matters. Entering selection mode clears every selection, so the
        /// item is marked only afterwards; reversing the two steps would wipe the item's selection.
        /// </summary>
        public IRelayCommand<OptionItem> SingleItemSelectCommand => AddCommand<OptionItem>(item =>
        {
            IsSelectable = true;

            item.Selected = true;

        }, item => !IsSelectable);


        #endregion

        #region Nested Types

        /// <summary>
        /// A row view model for one option value. It raises its own change notifications and
        /// reports selection changes back to the page model that owns it.
        /// </summary>
        public class OptionItem : INotifyPropertyChanged
        {
            #region Override Methods

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler handler = PropertyChanged;

                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion

            #region Public Event Handlers

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion

            #region Fields

            /// <summary>
            /// This back-reference lets a row change trigger the page model's refresh and its
            /// automatic exit from selection mode.
            /// </summary>
            private ProjectBatchLabelOptionsPageModel _pageModel;
            private bool _isCheckable;
            private bool _selected;
            private string _value;

            #endregion

            public OptionItem(ProjectBatchLabelOptionsPageModel pageModel)
            {
                _pageModel = pageModel;
            }

            #region Properties

            public bool IsCheckable
            {
                get { return _isCheckable; }
                set
                {
                    if (_isCheckable == value) return;

                    _isCheckable = value;

                    OnPropertyChanged(nameof(IsCheckable));
                }
            }

            public bool Selected
            {
                get { return _selected; }
                set
                {
                    // The guard suppresses notifications and the page-model refresh when the value
                    // has not changed.
                    if (_selected == value) return;

                    _selected = value;

                    OnPropertyChanged(nameof(Selected));

                    // After each change, the command states and counts are refreshed first. Then
                    // selection mode ends if this change left nothing selected, e.g. when the last
                    // checked row is unchecked.
                    _pageModel.UpdateSelected();
                    _pageModel.ClearIfNoneSelected();
                }
            }

            public string Value
            {
                get { return _value; }
                set
                {
                    if (string.Equals(_value, value, StringComparison.Ordinal)) return;

                    _value = value;

                    // ValueIsBlank is derived from Value, so its change notification is raised
                    // alongside Value's.
                    OnPropertyChanged(nameof(ValueIsBlank));
                    OnPropertyChanged(nameof(Value));
                }
            }

            public bool ValueIsBlank => string.IsNullOrEmpty(Value);

            #endregion
        }

        #endregion

        private void ClearIfNoneSelected()
        {
            // When the selected count falls to zero, the ClearSelectionCommand action sets
            // IsSelectable to false, which makes every row non-checkable.
            if (SelectedCount == 0)
            {
                ClearSelectionCommand.Execute(null);
            }
        }

        /// <summary>
        /// This re-evaluates the CanExecute of every command whose condition depends on selection.
        /// It also raises change notifications for all the derived selection properties, because
        /// none of them is stored.
        /// </summary>
        private void UpdateSelected()
        {
            ClearSelectionCommand.RaiseCanExecuteChanged();
            SelectCommand.RaiseCanExecuteChanged();
            NewOptionCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();

            RaisePropertyChanged(nameof(SelectedLabels));
            RaisePropertyChanged(nameof(SelectedCount));
            RaisePropertyChanged(nameof(SelectedItems));
            RaisePropertyChanged(nameof(HasSelected));
            RaisePropertyChanged(nameof(IsSelectable));
        }
    }

    /// <summary>
    /// This carries the label to edit into Init. The same label object is later updated in place by
    /// Closed.
    /// </summary>
    public class ProjectBatchLabelOptionsPageModelParameter
    {
        public ProjectBatchLabelOptionsPageModelParameter(ProjectBatchLabelsPageModel.LabelItem label)
        {
            Label = label;
        }

        public ProjectBatchLabelsPageModel.LabelItem Label { get; private set; }
    }
}
