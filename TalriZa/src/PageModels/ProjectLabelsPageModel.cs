/*
 * Lets the user view, add and delete up to three labels of a project. The labels are edited as
 * copies in memory and written back to the project's three label slots when the page closes. Init
 * loads the enabled slots into LabelItem objects, and commands switch a selection mode on and off,
 * select items and delete the selected ones after a confirmation dialog. Each LabelItem holds the
 * page model, so any change of its Selected flag refreshes command states and selection properties
 * and leaves selection mode once nothing is selected. Closed maps the list back to slots by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.Portable;
using Galtadex.Mobile;

namespace TalriZa.PageModels;

public class ProjectLabelsPageModel : FreshBasePageModel<ProjectLabelsPageModelParameter>
{
    /// <summary>
    /// Bindable row for one label; Id records the slot it came from in Init, while Name and Value
    /// are the editable fields.
    /// </summary>
    public class LabelItem : INotifyPropertyChanged
    {
        private readonly ProjectLabelsPageModel _pageModel;

        private bool _selected;

        private int _id;

        private bool _isCheckable;

        private string _name;

        private string _value;

        public LabelItem(ProjectLabelsPageModel pageModel)
        {
            _pageModel = pageModel;
        }

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public bool IsCheckable
        {
            get => _isCheckable;
            set
            {
                if (_isCheckable == value)
                {
                    return;
                }

                _isCheckable = value;
                OnPropertyChanged(nameof(IsCheckable));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                // NameIsBlank is computed from Name, so it has to be announced whenever Name
                // changes.
                OnPropertyChanged(nameof(NameIsBlank));
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool NameIsBlank => string.IsNullOrEmpty(Name);

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                {
                    return;
                }

                _selected = value;
                OnPropertyChanged(nameof(Selected));


                // Each real change of selection refreshes the page model; deselecting the last
                // selected item leaves selection mode through ClearIfNoneSelected.
                _pageModel.UpdateSelected();
                _pageModel.ClearIfNoneSelected();
            }
        }

        public string Value
        {
            get => _value;

            set
            {
                if (string.Equals(_value, value, StringComparison.Ordinal))
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        public virtual void OnPropertyChanged(string propertyName)
        {
            var changed = PropertyChanged;

            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    private Project _project;

    private ObservableCollection<LabelItem> _labels = new ObservableCollection<LabelItem>();

    public ProjectLabelsPageModel()
    {
    }

    public IRelayCommand ClearSelectionCommand => AddCommand(() => { IsSelectable = false; },
        () => IsSelectable);

    public IRelayCommand DeleteCommand => AddAsyncCommand(async () =>
        {
            var selected = SelectedLabels;
            // The dialog result is kept in deleteSingle for both the one-label and the
            // several-label message; only the text differs, e.g. three selected labels show
            // DeleteXLabels formatted with 3.
            var deleteSingle = selected.Count == 1
                ? await CoreMethods.DisplayAlert(AppResources.Delete,
                    string.Format(AppResources.XWillBeDeleted, AppResources.Label), AppResources.Delete,
                    AppResources.Cancel)
                : await CoreMethods.DisplayAlert(AppResources.Delete,
                    string.Format(AppResources.DeleteXLabels, selected.Count), AppResources.Delete,
                    AppResources.Cancel);

            if (deleteSingle)
            {
                // selected is a copied list, so removing its items from Labels does not disturb
                // this loop. Removal only changes the in-memory list; the project itself is
                // updated in Closed.
                foreach (var i in selected)
                {
                    Labels.Remove(i);
                }

                IsSelectable = false;
                UpdateSelected();
            }
        },
        () => HasSelected);

    public bool HasSelected => SelectedCount > 0;

    public bool IsSelectable
    {
        // Selection mode has no field of its own: it is on when any label is checkable, so with an
        // empty list it reads false even right after being set to true.
        get => Labels.Where(x => x.IsCheckable).Any();
        set
        {
            if (IsSelectable == value)
            {
                return;
            }

            // Entering or leaving the mode resets every checkmark; SingleItemSelectCommand relies
            // on this reset happening before it marks its item.
            Labels.Iterate(x =>
            {
                x.IsCheckable = value;
                x.Selected = false;
            });

            UpdateSelected();
            // Command properties are announced so that bindings read them again after the mode
            // changes.
            RaisePropertyChanged(nameof(ClearSelectionCommand));
            RaisePropertyChanged(nameof(NewLabelCommand));
            RaisePropertyChanged(nameof(SelectAllCommand));
            RaisePropertyChanged(nameof(SelectCommand));
            RaisePropertyChanged(nameof(SingleItemSelectCommand));
            RaisePropertyChanged();
        }
    }

    public ObservableCollection<LabelItem> Labels
    {
        get => _labels;
        set
        {
            if (Equals(_labels, value))
            {
                return;
            }

            // A new collection changes everything derived from the old one, so every dependent
            // property and command is announced.
            _labels = value;
            RaisePropertyChanged(nameof(IsSelectable));
            RaisePropertyChanged(nameof(ClearSelectionCommand));
            RaisePropertyChanged(nameof(NewLabelCommand));
            RaisePropertyChanged(nameof(SelectAllCommand));
            RaisePropertyChanged(nameof(SelectCommand));
            RaisePropertyChanged(nameof(SingleItemSelectCommand));
            RaisePropertyChanged(nameof(SelectedLabels));
            RaisePropertyChanged(nameof(SelectedCount));
            RaisePropertyChanged(nameof(HasSelected));
            RaisePropertyChanged(nameof(DeleteCommand));
            RaisePropertyChanged(nameof(SelectedItems));
            RaisePropertyChanged();
        }
    }

    public IRelayCommand NewLabelCommand => AddCommand(() =>
        {
            // A new item keeps Id 0, which is harmless because Closed places items by list
            // position, not by Id; the CanExecute limit of three matches the three slots.
            Labels.Add(new LabelItem(this) { Name = "", Value = "" });
            UpdateSelected();
        },
        () => Labels.Count < 3);

    public IRelayCommand SelectAllCommand => AddCommand(() =>
    {
        // Marks every item, which also switches selection mode on; each changed Selected flag
        // refreshes the page model on its own as well.
        Labels.Iterate(x =>
        {
            x.IsCheckable = true;
            x.Selected = true;
        });

        UpdateSelected();
    });


    public IRelayCommand SelectCommand => AddCommand(() => { IsSelectable = true; },
        () => !IsSelectable);

    public int SelectedCount => SelectedLabels.Count;

    public string SelectedItems
    {
        get
        {
            var count = SelectedCount;

            // Summary text for the selection: empty for none, OneLabel for one, otherwise XLabels
            // formatted with the count, e.g. 2.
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
    /// Built afresh on each read, so callers get a snapshot that later changes to Labels do not
    /// alter.
    /// </summary>
    public IReadOnlyList<LabelItem> SelectedLabels => Labels.Where(x => x.Selected).ToList().AsReadOnly();

    public IRelayCommand<LabelItem> SingleItemSelectCommand => AddCommand<LabelItem>(item =>
        {
            // Mode is switched on first because doing so clears every Selected flag; reversing the
            // two lines would unmark the item again.
            IsSelectable = true;

            item.Selected = true;
        },
        (item) => !IsSelectable);


    public override void Init(ProjectLabelsPageModelParameter parameter)
    {
        base.Init(parameter);

        _project = parameter.Project;
        // Only enabled slots become items, so a project with slots 0 and 2 enabled yields two
        // items with Ids 0 and 2, starting outside selection mode.
        Labels.Clear();

        for (int i = 0; i < 3; i++)
        {
            var label = _project.GetLabel(i);

            if (label is { Enabled: true })
            {
                Labels.Add(new LabelItem(this) { Id = i, Name = label.Description, Value = label.Value,IsCheckable = false});
            }
        }
    }

    protected override async Task Closed()
    {
        // Items are written back by position: with items loaded from slots 0 and 2, the second
        // item goes to slot 1 and slot 2 is emptied if enabled. A slot is rewritten only when it
        // is null or its description or value differs from the item at the same index.
        for (int i = 0; i < 3; i++)
        {
            var label = _project.GetLabel(i);

            if (i < Labels.Count)
            {
                if (label == null || (label.Description != Labels.ElementAt(i).Name) ||
                    (label.Value != Labels.ElementAt(i).Value))
                {
                    _project.SetLabel(i, new ProjectLabel(Labels.ElementAt(i).Name, Labels.ElementAt(i).Value, true,0));
                }
            }
            else if (label is { Enabled: true })
            {
                // Slots beyond the list length that are still enabled are overwritten with an
                // empty label built with false.
                _project.SetLabel(i, new ProjectLabel("", "", false,0));
            }
            }

        await base.Closed();
    }

    private void ClearIfNoneSelected()
    {
        // Runs after each selection change; once the count reaches zero the clear command turns
        // selection mode off.
        if (SelectedCount == 0)
        {
            ClearSelectionCommand.Execute(null);
        }
    }

    /// <summary>
    /// CanExecute is re-queried only for commands whose predicates depend on the list, the mode or
    /// the selection. DeleteCommand is re-queried here as well.
    /// </summary>
    private void UpdateSelected()
    {
        ClearSelectionCommand.RaiseCanExecuteChanged();
        DeleteCommand.RaiseCanExecuteChanged();
        SelectCommand.RaiseCanExecuteChanged();
        NewLabelCommand.RaiseCanExecuteChanged();

        RaisePropertyChanged(nameof(SelectedLabels));
        RaisePropertyChanged(nameof(SelectedCount));
        RaisePropertyChanged(nameof(SelectedItems));
        RaisePropertyChanged(nameof(HasSelected));
        RaisePropertyChanged(nameof(IsSelectable));
    }
}

/// <summary>
/// Carries the project whose labels the page edits into Init, which reads Project without a null
/// check.
/// </summary>
public class ProjectLabelsPageModelParameter
{
    public ProjectLabelsPageModelParameter(Project project)
    {
        Project = project;
    }

    public Project Project { get; private set; }
}
