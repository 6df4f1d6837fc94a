using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Galtadex.Mobile
{
    public interface IRelayCommand : ICommand
    {
        void RaiseCanExecuteChanged();

        /// <summary>
        /// Re-checks can-execute whenever the page model raises a change of the given property.
        /// </summary>
        IRelayCommand DependsOn<TProperty>(Expression<Func<TProperty>> property);
    }

    public interface IRelayCommand<T> : IRelayCommand
    {
        void Execute(T parameter);
    }

    /// <summary>
    /// A command made by a page model's AddCommand or AddAsyncCommand. Can-execute is the function it
    /// was given (true when there is none); a control bound to the command takes no tap while it is
    /// false, but a call from code runs it. An asynchronous command runs only while its page model is
    /// processing input, and keeps the page model from processing other input until it completes.
    /// </summary>
    internal class RelayCommand : IRelayCommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly FreshBasePageModelBase _pageModel;
        private readonly HashSet<string> _dependsOn = new HashSet<string>();

        public RelayCommand(Func<object, Task> execute, Func<object, bool> canExecute, FreshBasePageModelBase pageModel)
        {
            _execute = execute;
            _canExecute = canExecute;
            _pageModel = pageModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter)
        {
            if (_pageModel == null)
            {
                _execute(parameter);
            }
            else
            {
                _pageModel.RunCommand(() => _execute(parameter));
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Commands are kept and handed out again, so each property is watched once.
        /// </summary>
        public IRelayCommand DependsOn<TProperty>(Expression<Func<TProperty>> property)
        {
            var name = ((property.Body as MemberExpression) ?? (property.Body as UnaryExpression)?.Operand as MemberExpression)?.Member.Name;
            if (_pageModel != null && name != null && _dependsOn.Add(name))
            {
                _pageModel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == name)
                        RaiseCanExecuteChanged();
                };
            }
            return this;
        }
    }

    internal class RelayCommand<T> : RelayCommand, IRelayCommand<T>
    {
        public RelayCommand(Func<T, Task> execute, Func<T, bool> canExecute, FreshBasePageModelBase pageModel)
            : base(p => execute(Cast(p)), canExecute == null ? null : (p => p is T || p == null ? canExecute(Cast(p)) : false), pageModel)
        {
        }

        public void Execute(T parameter) => Execute((object)parameter);

        private static T Cast(object parameter) => parameter is T value ? value : default(T);
    }
}
