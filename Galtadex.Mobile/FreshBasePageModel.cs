using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galtadex.Mobile
{
    public class FreshBackButtonPressedEventArgs : EventArgs
    {
        /// <summary>
        /// Set to keep the page: the back press then does nothing more.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// What every page model has, whatever its parameter: the navigation methods, the lifecycle,
    /// property-changed notification and the commands.
    /// </summary>
    public abstract class FreshBasePageModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, IRelayCommand> _commands = new Dictionary<string, IRelayCommand>();
        private bool _isProcessingInput = true;
        private bool _showBusy;
        private bool _showBusyDelayed;
        private bool _opened;
        private bool _closed;
        private bool _removed;
        private bool _appeared;

        public event PropertyChangedEventHandler PropertyChanged;

        public IPageModelCoreMethods CoreMethods { get; set; }

        /// <summary>
        /// The page this page model is the binding context of.
        /// </summary>
        public Page CurrentPage { get; internal set; }

        /// <summary>
        /// The navigation container whose stack holds the page.
        /// </summary>
        public IFreshNavigationService CurrentNavigationService { get; internal set; }

        /// <summary>
        /// False while one of this page model's asynchronous commands runs, so that a second tap is
        /// refused; commands pass it as their can-execute.
        /// </summary>
        public bool IsProcessingInput
        {
            get => _isProcessingInput;
            private set
            {
                if (_isProcessingInput == value)
                {
                    return;
                }
                _isProcessingInput = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowBusy
        {
            get => _showBusy;
            set
            {
                if (_showBusy == value)
                {
                    return;
                }
                _showBusy = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Shows the busy indicator only if it is still asked for after half a second, so quick work
        /// does not flash it; clearing it hides the indicator at once.
        /// </summary>
        public bool ShowBusyDelayed
        {
            get => _showBusyDelayed;
            set
            {
                if (_showBusyDelayed == value)
                {
                    return;
                }
                _showBusyDelayed = value;
                RaisePropertyChanged();
                if (value)
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        if (_showBusyDelayed)
                        {
                            ShowBusy = true;
                        }
                        return false;
                    });
                }
                else
                {
                    ShowBusy = false;
                }
            }
        }

        /// <summary>
        /// True while the page is the one shown on top.
        /// </summary>
        public bool IsAtNavigationTop => _appeared;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression ?? (property.Body as UnaryExpression)?.Operand as MemberExpression;
            RaisePropertyChanged(member?.Member.Name);
        }

        /// <summary>
        /// A command's can-execute may read any of the page model's state, so every change asks
        /// the commands again.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
            foreach (var command in new List<IRelayCommand>(_commands.Values))
            {
                command.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Commands are kept by name, so a property that builds its command on every read hands out
        /// the same command each time.
        /// </summary>
        protected IRelayCommand AddCommand(Action execute, Func<bool> canExecute = null, [CallerMemberName] string name = null)
        {
            return Keep(name, () => new RelayCommand(_ => { execute(); return Task.CompletedTask; }, canExecute == null ? null : (_ => canExecute()), null));
        }

        protected IRelayCommand<T> AddCommand<T>(Action<T> execute, Func<T, bool> canExecute = null, [CallerMemberName] string name = null)
        {
            return Keep(name, () => new RelayCommand<T>(p => { execute(p); return Task.CompletedTask; }, canExecute, null));
        }

        protected IRelayCommand AddAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, [CallerMemberName] string name = null)
        {
            return Keep(name, () => new RelayCommand(_ => execute(), canExecute == null ? null : (_ => canExecute()), this));
        }

        protected IRelayCommand<T> AddAsyncCommand<T>(Func<T, Task> execute, Func<T, bool> canExecute = null, [CallerMemberName] string name = null)
        {
            return Keep(name, () => new RelayCommand<T>(execute, canExecute, this));
        }

        private TCommand Keep<TCommand>(string name, Func<TCommand> create) where TCommand : class, IRelayCommand
        {
            if (!_commands.TryGetValue(name, out var command))
            {
                command = create();
                _commands[name] = command;
            }
            return (TCommand)command;
        }

        internal async void RunCommand(Func<Task> execute)
        {
            if (!IsProcessingInput)
            {
                return;
            }
            IsProcessingInput = false;
            try
            {
                await execute();
            }
            finally
            {
                IsProcessingInput = true;
            }
        }

        /// <summary>
        /// The page is shown for the first time.
        /// </summary>
        protected virtual Task Opened() => Task.CompletedTask;

        /// <summary>
        /// The page is shown: after Opened the first time, and whenever it is uncovered again.
        /// </summary>
        protected virtual Task Activated() => Task.CompletedTask;

        /// <summary>
        /// Another page covers the page.
        /// </summary>
        protected virtual Task Deactivated() => Task.CompletedTask;

        /// <summary>
        /// The page has left its navigation stack for good.
        /// </summary>
        protected virtual Task Closed() => Task.CompletedTask;

        protected virtual void ViewBackButtonPressed(object sender, FreshBackButtonPressedEventArgs e)
        {
        }

        internal abstract void InitWith(object parameter);

        internal void SendBackButtonPressed(object sender, FreshBackButtonPressedEventArgs e) => ViewBackButtonPressed(sender, e);

        internal void WireEvents(Page page)
        {
            page.Appearing += async (s, e) =>
            {
                if (_closed)
                {
                    return;
                }
                _appeared = true;
                if (!_opened)
                {
                    _opened = true;
                    await Opened();
                }
                await Activated();
            };
            page.Disappearing += async (s, e) =>
            {
                _appeared = false;
                // A page that disappears is deactivated, also when it leaves for good.
                if (!_closed)
                {
                    await Deactivated();
                }
                if (_removed)
                {
                    await Close();
                }
            };
        }

        /// <summary>
        /// The page has been taken off its stack. A page still shown closes when it disappears;
        /// one already covered closes now.
        /// </summary>
        internal async Task Remove()
        {
            _removed = true;
            if (!_appeared)
            {
                await Close();
            }
        }

        private async Task Close()
        {
            if (_closed || !_opened)
            {
                return;
            }
            _closed = true;
            await Closed();
        }
    }

    public abstract class FreshBasePageModel<TParameter> : FreshBasePageModelBase
    {
        /// <summary>
        /// Receives the parameter the page model was pushed with, before its page is shown.
        /// </summary>
        public virtual void Init(TParameter parameter)
        {
        }

        internal override void InitWith(object parameter)
        {
            Init(parameter is TParameter value ? value : default(TParameter));
        }
    }
}
