/*
 * Adapts plain delegates to ICommand for bindings, in a parameterless form and a typed form.
 * CanExecute answers true when no predicate was given. CanExecuteChanged is not tied to
 * CommandManager, so the owner must call RaiseCanExecuteChanged whenever the predicate's answer
 * may have changed.
 */
using System;
using System.Windows.Input;

namespace Dorvonia.Windows.Input
{
    /// <summary>
    /// Runs a delegate; CanExecuteChanged is raised only by RaiseCanExecuteChanged.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // Does not consult CanExecute, so whether to run is left to the caller or the bound
            // control.
            _execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Runs a delegate that takes the command parameter.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T. A wrong type throws InvalidCastException, and a null
            // parameter for a value-type T throws NullReferenceException.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            // Uses the same cast as CanExecute and throws the same exceptions.
            _execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
