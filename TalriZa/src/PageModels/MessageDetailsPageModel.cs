using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Edits a project message: its name and its dated notes. Notes are added and deleted on the
    /// message in memory; Done renames the message if needed and saves it through IModelService,
    /// Cancel leaves the file as it was. A new message has no file until Done.
    /// </summary>
    public class MessageDetailsPageModel : FreshBasePageModel<MessageDetailsPageModelParameter>
    {
        private IIndexingService _indexingService;
        private IModelService _modelService;
        private Message _message;
        private string _messageName = "";
        private ObservableCollectionFast<MessageItem> _messages = new ObservableCollectionFast<MessageItem>();
        private string _originalMessageName;
        private Project _project;
        private string _projectRelativePath;
        private MessageItem _selectedMessageItem;

        public MessageDetailsPageModel(IModelService modelService, IIndexingService indexingService)
        {
            _modelService = modelService;
            _indexingService = indexingService;
        }

        public IRelayCommand CancelCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPageModel(true);
        }, () => IsProcessingInput);

        public IRelayCommand ClearSelectionCommand => AddCommand(() =>
        {
            IsSelectable = false;
        }, () => IsProcessingInput && IsSelectable);

        /// <summary>
        /// Removes the checked notes. Nothing is written until Done, so Cancel brings them back.
        /// </summary>
        public IRelayCommand DeleteCommand => AddCommand(() =>
        {
            var selected = SelectedMessages;
            foreach (var item in selected)
            {
                _message.DeleteHeader(item.Id);
            }

            IsSelectable = false;
            Messages.RemoveAll(x => selected.Contains(x));
            UpdateSelected();
        }, () => IsProcessingInput && HasSelected);

        public IRelayCommand DoneCommand => AddAsyncCommand(async () =>
        {
            var name = MessageName.Trim();
            ShowBusyDelayed = true;
            try
            {
                await Task.Run(() =>
                {
                    if (IsNew)
                    {
                        _message.SqliteFilePath = Path.Combine(_indexingService.IndexedRoot,
                            _project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath,
                            name + IndexedType.MessageFile.GetInfo().Extension);
                    }
                    else if (!string.Equals(name, _originalMessageName, StringComparison.Ordinal))
                    {
                        _modelService.RenameMessage(_message, name);
                    }

                    _modelService.SyncMessage(_message);
                });
            }
            finally
            {
                ShowBusyDelayed = false;
            }

            await CoreMethods.PopPageModel(true);
        }, () => IsProcessingInput && _message != null && !MessageNameInvalid);

        public bool HasSelected => SelectedCount > 0;

        /// <summary>
        /// A new message is one opened without a name; the name entry then takes the focus.
        /// </summary>
        public bool IsNew => _originalMessageName == null;

        /// <summary>
        /// The page is in selection mode while the notes show check boxes. Setting it shows or
        /// hides them and clears every selection.
        /// </summary>
        public bool IsSelectable
        {
            get => Messages.Any(x => x.IsCheckable);
            set
            {
                if (IsSelectable == value)
                {
                    return;
                }

                Messages.Iterate(x => { x.IsCheckable = value; x.Selected = false; });
                UpdateSelected();
            }
        }

        /// <summary>
        /// In selection mode a tap checks or unchecks the note; otherwise a tap does nothing, the
        /// note's whole text being shown already. The short wait lets the list show the tap before
        /// its highlight is cleared.
        /// </summary>
        public IRelayCommand<MessageItem> MessageItemSelectedCommand => AddAsyncCommand<MessageItem>(async item =>
        {
            if (!Equals(_selectedMessageItem, item))
            {
                _selectedMessageItem = item;
                RaisePropertyChanged(nameof(SelectedMessageItem));
            }

            if (IsSelectable)
            {
                item.Selected = !item.Selected;
            }

            await Task.Delay(100);
            SelectedMessageItem = null;
        }, item => IsProcessingInput && item != null);

        public string MessageName
        {
            get => _messageName;
            set
            {
                if (string.Equals(_messageName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _messageName = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(MessageNameInvalid));
                DoneCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The name is invalid when blank after trimming, when it holds characters a file name may
        /// not hold, or when another message of that name is already in the folder.
        /// </summary>
        public bool MessageNameInvalid
        {
            get
            {
                var name = MessageName?.Trim();
                return string.IsNullOrEmpty(name)
                    || PathHelper.MakeValidFileName(name) != name
                    || (!string.Equals(name, _originalMessageName, StringComparison.CurrentCultureIgnoreCase)
                        && _modelService.MessageExists(_project, Path.Combine(_projectRelativePath, name)));
            }
        }

        public ObservableCollectionFast<MessageItem> Messages
        {
            get => _messages;
            set
            {
                if (Equals(_messages, value))
                {
                    return;
                }

                _messages = value;
                RaisePropertyChanged();
                UpdateSelected();
            }
        }

        /// <summary>
        /// Asks for the text of a new note and adds it, dated now, at the end of the list.
        /// </summary>
        public IRelayCommand NewMessageCommand => AddAsyncCommand(async () =>
        {
            var result = new TaskCompletionSource<string>();
            var navigationContainer = new FreshNavigationContainer<MessageItemPageModel, MessageItemPageModelParameter>(
                FreshIOC.Container.Resolve<MessageItemPageModel>(), ColorHelper.GaltadexOrange,
                new MessageItemPageModelParameter(result), "MessageItem");
            await CoreMethods.PushNewNavigationServiceModal(navigationContainer);

            var text = await result.Task;
            if (!string.IsNullOrWhiteSpace(text))
            {
                var header = _message.AddHeader(DateTime.Now, text);
                Messages.Add(new MessageItem(this, _message.State.MaxId, header));
            }
        }, () => IsProcessingInput && _message != null && !IsSelectable);

        public IRelayCommand SelectAllCommand => AddCommand(() =>
        {
            Messages.Iterate(x => { x.IsCheckable = true; x.Selected = true; });
            UpdateSelected();
        }, () => IsProcessingInput && Messages.Count > 0);

        public IRelayCommand SelectCommand => AddCommand(() =>
        {
            IsSelectable = true;
        }, () => IsProcessingInput && !IsSelectable && Messages.Count > 0);

        public int SelectedCount => SelectedMessages.Count;

        public string SelectedItems
        {
            get
            {
                var count = SelectedCount;
                if (count == 0)
                {
                    return "";
                }

                return count == 1 ? AppResources.OneItem : string.Format(AppResources.XItems, count);
            }
        }

        public IReadOnlyList<MessageItem> SelectedMessages => Messages.Where(x => x.Selected).ToList().AsReadOnly();

        /// <summary>
        /// Bound to the list selection; picking a row runs MessageItemSelectedCommand, and null
        /// (the command clearing it) does nothing.
        /// </summary>
        public MessageItem SelectedMessageItem
        {
            get => _selectedMessageItem;
            set
            {
                if (Equals(_selectedMessageItem, value))
                {
                    return;
                }

                _selectedMessageItem = value;
                RaisePropertyChanged();
                if (_selectedMessageItem != null)
                {
                    MessageItemSelectedCommand.Execute(value);
                }
            }
        }

        /// <summary>
        /// A long press puts the page in selection mode with only the pressed note checked.
        /// </summary>
        public IRelayCommand<MessageItem> SingleItemSelectCommand => AddCommand<MessageItem>(item =>
        {
            IsSelectable = true;
            item.Selected = true;
        }, item => item != null && !IsSelectable);

        public override void Init(MessageDetailsPageModelParameter parameter)
        {
            base.Init(parameter);

            _project = parameter.Project;
            _projectRelativePath = parameter.ProjectRelativePath ?? "";
            _originalMessageName = parameter.MessageName;
            MessageName = parameter.MessageName ?? "";

            if (IsNew)
            {
                // Its file path is set from the name on Done.
                _message = new Message("");
            }
        }

        /// <summary>
        /// An existing message is read when the page is first shown.
        /// </summary>
        protected override async Task Opened()
        {
            await base.Opened();

            if (!IsNew)
            {
                ShowBusyDelayed = true;
                try
                {
                    var messagePath = Path.Combine(_projectRelativePath, _originalMessageName + IndexedType.MessageFile.GetInfo().Extension);
                    _message = await Task.Run(() => _modelService.GetMessage(_project, messagePath));
                    Messages.Reset(_message.GetHeaders(0)
                        .OrderBy(x => x.Value.Date)
                        .ThenBy(x => x.Key)
                        .Select(x => new MessageItem(this, x.Key, x.Value)));
                }
                finally
                {
                    ShowBusyDelayed = false;
                }

                UpdateSelected();
                DoneCommand.RaiseCanExecuteChanged();
                NewMessageCommand.RaiseCanExecuteChanged();
            }
        }

        private void ClearIfNoneSelected()
        {
            if (SelectedCount == 0)
            {
                ClearSelectionCommand.Execute(null);
            }
        }

        private void UpdateSelected()
        {
            RaisePropertyChanged(nameof(SelectedMessages));
            RaisePropertyChanged(nameof(SelectedCount));
            RaisePropertyChanged(nameof(SelectedItems));
            RaisePropertyChanged(nameof(HasSelected));
            RaisePropertyChanged(nameof(IsSelectable));
            ClearSelectionCommand.RaiseCanExecuteChanged();
            SelectCommand.RaiseCanExecuteChanged();
            SelectAllCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
            NewMessageCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// One note of the message.
        /// </summary>
        public class MessageItem : INotifyPropertyChanged
        {
            private MessageDetailsPageModel _pageModel;
            private bool _isCheckable;
            private bool _selected;

            public MessageItem(MessageDetailsPageModel pageModel, int id, MessageHeader header)
            {
                _pageModel = pageModel;
                Id = id;
                Date = header.Date;
                Text = header.Value;
            }

            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            public DateTime Date { get; }

            /// <summary>
            /// The note's id within the message.
            /// </summary>
            public int Id { get; }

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

            /// <summary>
            /// Each change tells the page, which leaves selection mode once nothing is checked.
            /// </summary>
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
                    _pageModel.ClearIfNoneSelected();
                    _pageModel.UpdateSelected();
                }
            }

            public string Text { get; }

            public string Time => Date.SafeToString();

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class MessageDetailsPageModelParameter
    {
        /// <summary>
        /// The project and the folder inside it (relative to the project) the message is in, and
        /// the message's name without extension, or null for a new message.
        /// </summary>
        public MessageDetailsPageModelParameter(Project project, string projectRelativePath, string messageName = null)
        {
            Project = project;
            ProjectRelativePath = projectRelativePath;
            MessageName = messageName;
        }

        public string MessageName { get; }

        public Project Project { get; }

        public string ProjectRelativePath { get; }
    }
}
