using System;
using System.Windows.Input;

namespace Lantavex.UI.Generic
{
    /// <summary>
    /// A command over delegates; its CanExecute is asked again whenever the CommandManager suggests a requery.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action action;
        readonly Func<bool> canExecute;

        public RelayCommand(Action action, Func<bool> canExecute = null)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Bound to CommandManager.RequerySuggested, so CanExecute is asked again whenever WPF
        /// requeries. A change inside this command never triggers that by itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// With no predicate the command can always run.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public void Execute(object parameter) => action();
    }

    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> action;
        readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> action, Func<T, bool> canExecute = null)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// The parameter is cast to T. A parameter of another type throws, and so does a null
        /// parameter when T is a value type.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute == null || canExecute((T)parameter);

        public void Execute(object parameter) => action((T)parameter);
    }
}
