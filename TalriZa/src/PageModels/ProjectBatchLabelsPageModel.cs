/*
 * Edits a project's batch labels. Init copies the enabled labels from five project slots into
 * LabelItem wrappers. The user then adds, selects and deletes items in Labels, and Closed writes
 * the list back to the project slot by slot. Selection mode is not stored: it is derived from
 * whether any item is checkable. Each LabelItem calls back into the page model when its Selected
 * value changes, so command availability and the selection text stay current.
 */
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.Portable;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
	/// <summary>
	/// Carries the project whose batch labels are edited; Init reads it.
	/// </summary>
	public class ProjectBatchLabelsPageModelParameter
	{
		public ProjectBatchLabelsPageModelParameter(Project project)
		{
			Project = project;
		}

		public Project Project { get; private set; }
	}

	public class ProjectBatchLabelsPageModel : FreshBasePageModel<ProjectBatchLabelsPageModelParameter>
	{
		/// <summary>
		/// Set in Init and used again in Closed, so Closed depends on Init having run first.
		/// </summary>
		private Project _project;
		private ObservableCollection<LabelItem> _labels = new ObservableCollection<LabelItem>();

		public ProjectBatchLabelsPageModel()
		{
		}

		/// <summary>
		/// Only enabled in selection mode. Setting IsSelectable to false makes every item
		/// uncheckable and unselected.
		/// </summary>
		public IRelayCommand ClearSelectionCommand
		{
			get
			{
				return AddCommand(() =>
				{
					IsSelectable = false;
				}, () => IsSelectable, nameof(ClearSelectionCommand));
			}
		}

		public IRelayCommand DeleteCommand
		{
			get
			{
				// Asks with a singular or plural message, then removes the items from Labels only;
				// the project itself changes later, in Closed.
				return AddAsyncCommand(async () =>
				{
					var selected = SelectedLabels;
					bool confirmed;
					if (selected.Count == 1)
					{
						confirmed = await CoreMethods.DisplayAlert(
							AppResources.Delete,
							string.Format(
								AppResources.XWillBeDeleted,
								AppResources.Label),
							AppResources.Delete, AppResources.Cancel);
					}
					else
					{
						confirmed = await CoreMethods.DisplayAlert(
							AppResources.Delete,
							string.Format(AppResources.DeleteXLabels, selected.Count),
							AppResources.Delete, AppResources.Cancel);
					}

					if (confirmed)
					{
						// selected is a separate list built by SelectedLabels, so removing from
						// Labels here does not alter the sequence being enumerated.
						foreach (var item in selected)
							Labels.Remove(item);
						IsSelectable = false;
						UpdateSelected();
					}
				}, () => HasSelected, nameof(DeleteCommand));
			}
		}

		public bool HasSelected => SelectedCount > 0;

		/// <summary>
		/// True when at least one item is checkable, so an empty Labels list always reads as not
		/// selectable.
		/// </summary>
		public bool IsSelectable
		{
			get
			{
				return Labels
					.Where((x) => x.IsCheckable)
					.Any();
			}
			set
			{
				if (IsSelectable == value)
					return;

				// Both entering and leaving selection mode clear every item's Selected value, and
				// each cleared item calls back into the page model.
				Labels.Iterate((x) =>
				{
					x.IsCheckable = value;
					x.Selected = false;
				});

				UpdateSelected();
				RaisePropertyChanged(nameof(ClearSelectionCommand));
				RaisePropertyChanged(nameof(NewLabelCommand));
				RaisePropertyChanged(nameof(SelectAllCommand));
				RaisePropertyChanged(nameof(SelectCommand));
				RaisePropertyChanged(nameof(SingleItemSelectCommand));
				RaisePropertyChanged(nameof(IsSelectable));
            }
        }

		/// <summary>
		/// Opens the options page for one label. Availability follows IsProcessingInput, not the
		/// selection state.
		/// </summary>
		public IRelayCommand<LabelItem> LabelInfoCommand
		{
			get
			{
				return AddAsyncCommand<LabelItem>(async (label) =>
				{
					await CoreMethods.PushPageModel<ProjectBatchLabelOptionsPageModel,
						ProjectBatchLabelOptionsPageModelParameter>(
						new ProjectBatchLabelOptionsPageModelParameter(label),
							false, true);
				},
				(label) => IsProcessingInput, nameof(LabelInfoCommand));
			}
		}

		/// <summary>
		/// Every value derived from Labels is re-announced, because they are all computed from the
		/// collection on each read.
		/// </summary>
		public ObservableCollection<LabelItem> Labels
		{
			get
			{
				return _labels;
			}
			set
			{
				if (Equals(_labels, value))
					return;

				_labels = value;
				RaisePropertyChanged(nameof(IsSelectable));
				RaisePropertyChanged(nameof(ClearSelectionCommand));
				RaisePropertyChanged(nameof(NewLabelCommand));
				RaisePropertyChanged(nameof(SelectAllCommand));
				RaisePropertyChanged(nameof(SelectCommand));
				RaisePropertyChanged(nameof(SingleItemSelectCommand));
				RaisePropertyChanged(nameof(CanCreateLabel));
				RaisePropertyChanged(nameof(SelectedLabels));
				RaisePropertyChanged(nameof(SelectedCount));
				RaisePropertyChanged(nameof(HasSelected));
				RaisePropertyChanged(nameof(DeleteCommand));
				RaisePropertyChanged(nameof(SelectedItems));
                RaisePropertyChanged(nameof(Labels));
            }
        }

		/// <summary>
		/// The limit of five matches the five project slots that Init and Closed loop over.
		/// </summary>
		public bool CanCreateLabel => Labels.Count < 5;

		public IRelayCommand<String> NewLabelCommand
		{
			get
			{
				// labelType must be the name of a ProjectBatchLabelType member, or Enum.Parse
				// throws. The new item has an empty name, no options and Id 0.
				return AddCommand<String>((labelType) =>
				{
					Labels.Add(new LabelItem(this)
					{
						Name = "",
						LabelType = (ProjectBatchLabelType)Enum.Parse(typeof(ProjectBatchLabelType), labelType)
					});
					UpdateSelected();
				}, (labelType) => Labels.Count < 5, nameof(NewLabelCommand));
			}
		}

		public IRelayCommand SelectAllCommand
		{
			get
			{
				// Enters selection mode by making every item checkable. It has no can-execute
				// condition, so it is always enabled.
				return AddCommand(() =>
				{
					Labels.Iterate((x) =>
					{
						x.IsCheckable = true;
						x.Selected = true;
					});

					UpdateSelected();
				}, null, nameof(SelectAllCommand));
			}
		}

		public IRelayCommand SelectCommand
		{
			get
			{
				return AddCommand(() =>
				{
					IsSelectable = true;
				}, () => !IsSelectable, nameof(SelectCommand));
			}
		}

		public int SelectedCount
		{
			get { return SelectedLabels.Count; }
		}

		/// <summary>
		/// Returns an empty string for no selection, OneLabel for one, and otherwise XLabels
		/// formatted with the count, for example 3.
		/// </summary>
		public string SelectedItems
		{
			get
			{
				if (SelectedCount == 0)
					return "";
				if (SelectedCount == 1)
					return AppResources.OneLabel;
				return string.Format(AppResources.XLabels, SelectedCount);
			}
		}

		/// <summary>
		/// Builds a new list on each read, so SelectedCount and HasSelected each rescan Labels.
		/// </summary>
		public IReadOnlyList<LabelItem> SelectedLabels
		{
			get
			{
				return Labels.Where((x) => x.Selected).ToList().AsReadOnly();
			}
		}

		/// <summary>
		/// Selection mode is switched on before the item is selected, because setting IsSelectable
		/// clears every selection. In the reverse order, this item would end up unselected.
		/// </summary>
		public IRelayCommand<LabelItem> SingleItemSelectCommand
		{
			get
			{
				return AddCommand<LabelItem>((item) =>
				{
					IsSelectable = true;
					item.Selected = true;
				}, (item) => !IsSelectable, nameof(SingleItemSelectCommand));
			}
		}

		/// <summary>
		/// Loads slots 0 to 4, skipping null or disabled labels, and records the slot in Id. For
		/// example, if only slots 0 and 2 are enabled, they become list positions 0 and 1.
		/// </summary>
		public override void Init(ProjectBatchLabelsPageModelParameter parameter)
		{
			base.Init(parameter);
			_project = parameter.Project;
			Labels.Clear();
			for (int i = 0; i < 5; i++)
			{
				var l = _project.GetBatchLabel(i);
				if (l != null && l.Enabled)
					Labels.Add(new LabelItem(this)
					{
						Id = i,
						Name = l.Description,
						LabelType = l.LabelType,
						Options = new ObservableCollection<string>(l.Options),
						IsCheckable = false
					});
			}
		}

		protected override async Task Activated()
		{
			await base.Activated();
			// NumberOfValues is computed from Options.Count but is only raised when Options is
			// replaced. Re-raising it here picks up any change to the collection's contents.
			Labels.Iterate((x) => x.UpdateWithNewOptions());
		}

		/// <summary>
		/// Writes list position i to slot i, and only when the name, type or options differ. An
		/// enabled slot past the end of the list is overwritten with a blank label built with
		/// false. For example, with enabled slots 0 and 2 left unchanged, slot 1 receives the old
		/// slot 2 label and slot 2 is blanked.
		/// </summary>
		protected override async Task Closed()
		{
			for (int i = 0; i < 5; i++)
			{
				var l = _project.GetBatchLabel(i);
				if (i < Labels.Count)
				{
					if (l == null ||
						l.Description != Labels[i].Name ||
						l.LabelType != Labels[i].LabelType ||
						!l.Options.SequenceEqual(Labels[i].Options))
					{
						_project.SetBatchLabel(i, new ProjectBatchLabel(
							Labels[i].Name, Labels[i].LabelType,
							Labels[i].Options))
;
					}
				}
				else if (l != null && l.Enabled)
				{
					_project.SetBatchLabel(i, new ProjectBatchLabel(
						"", ProjectBatchLabelType.TextOnly,
						new List<string>(), false));
				}
			}
			await base.Closed();
		}

		/// <summary>
		/// Leaves selection mode once the last selected item is cleared. LabelItem.Selected calls
		/// this after each change.
		/// </summary>
		private void ClearIfNoneSelected()
		{
			if (SelectedCount == 0)
				ClearSelectionCommand.Execute(null);
		}

		/// <summary>
		/// Re-evaluates the commands' can-execute state and re-announces the selection-derived
		/// properties. It is called after any change to the selection or to list membership.
		/// </summary>
		private void UpdateSelected()
		{
			ClearSelectionCommand.RaiseCanExecuteChanged();
			SelectCommand.RaiseCanExecuteChanged();
			NewLabelCommand.RaiseCanExecuteChanged();
			LabelInfoCommand.RaiseCanExecuteChanged();
			DeleteCommand.RaiseCanExecuteChanged();
			RaisePropertyChanged(nameof(SelectedLabels));
			RaisePropertyChanged(nameof(SelectedCount));
			RaisePropertyChanged(nameof(SelectedItems));
			RaisePropertyChanged(nameof(HasSelected));
			RaisePropertyChanged(nameof(IsSelectable));
			RaisePropertyChanged(nameof(CanCreateLabel));
        }

		/// <summary>
		/// Wrapper around ProjectBatchLabel so that we can redisplay this list.
		/// </summary>
		public class LabelItem : INotifyPropertyChanged
		{
			/// <summary>
			/// Back-reference that Selected uses to notify the page model.
			/// </summary>
			private ProjectBatchLabelsPageModel _pageModel;
			private bool _selected;
			/// <summary>
			/// The slot index set in Init. Closed writes by list position instead, so this can
			/// differ from the slot written.
			/// </summary>
			private int _id;
			private bool _isCheckable;
			private ProjectBatchLabelType _labelType;
			private string _name;
			private ObservableCollection<string> _options = new ObservableCollection<string>();

			public LabelItem(ProjectBatchLabelsPageModel pageModel)
			{
				_pageModel = pageModel;
			}

			/// <summary>
			/// Only drop-down and combined label types carry options.
			/// </summary>
			public bool HasOptions => LabelType switch
			{
				ProjectBatchLabelType.DropDown or ProjectBatchLabelType.Combined => true,
				_ => false,
			};

			public int Id
			{
				get
				{
					return _id;
				}
				set
				{
					var oldValue = _id;
					if (EqualityComparer<int>.Default.Equals(oldValue, value))
						return;
					_id = value;
					RaisePropertyChanged();
				}
			}

			public bool IsCheckable
			{
				get
				{
					return _isCheckable;
				}
				set
				{
					var oldValue = _isCheckable;
					if (EqualityComparer<bool>.Default.Equals(oldValue, value))
						return;
					_isCheckable = value;
					RaisePropertyChanged();
				}
			}

			public ProjectBatchLabelType LabelType
			{
				get
				{
					return _labelType;
				}
				set
				{
					var oldValue = _labelType;
					if (EqualityComparer<ProjectBatchLabelType>.Default.Equals(oldValue, value))
						return;
					_labelType = value;
					RaisePropertyChanged(nameof(HasOptions));
					RaisePropertyChanged();
				}
			}

			public string Name
			{
				get
				{
					return _name;
				}
				set
				{
					var oldValue = _name;
					if (string.Equals(oldValue, value, StringComparison.Ordinal))
						return;
					_name = value;
					RaisePropertyChanged(nameof(NameIsBlank));
					RaisePropertyChanged();
				}
			}

			public bool NameIsBlank => string.IsNullOrEmpty(Name);

			/// <summary>
			/// Text built from the current option count. Because it is computed, it needs an
			/// explicit notice when Options changes in place.
			/// </summary>
			public string NumberOfValues => string.Format(AppResources.XValues, Options.Count);

			public ObservableCollection<string> Options
			{
				get
				{
					return _options;
				}
				set
				{
					var oldValue = _options;
					if (Equals(oldValue, value))
						return;
					_options = value;
					RaisePropertyChanged(nameof(NumberOfValues));
					RaisePropertyChanged();
				}
			}

			/// <summary>
			/// After notifying, this asks the page model to refresh. If this was the last selected
			/// item, ClearIfNoneSelected ends selection mode.
			/// </summary>
			public bool Selected
			{
				get
				{
					return _selected;
				}
				set
				{
					if (_selected == value)
						return;

					_selected = value;
					RaisePropertyChanged();
					_pageModel.UpdateSelected();
					_pageModel.ClearIfNoneSelected();
				}
			}

			#region INotifyPropertyChanged Members

			public event PropertyChangedEventHandler PropertyChanged;

			#endregion INotifyPropertyChanged Members

			/// <summary>
			/// Called on activation to refresh the value count after Options may have been edited
			/// in place.
			/// </summary>
			public void UpdateWithNewOptions()
			{
				RaisePropertyChanged(nameof(NumberOfValues));
			}

			protected void RaisePropertyChanged([CallerMemberName]string propertyName = null)
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
					handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
