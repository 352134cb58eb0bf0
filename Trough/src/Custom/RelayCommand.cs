/*
 * Adapts delegates to WPF's ICommand, converting the untyped command parameter to T with
 * Convert.ChangeType before calling either delegate.
 */
using System;
using System.Windows.Input;

namespace Trough.Custom
{
    public class RelayCommand<T> : ICommand
    {
        #region Fields

        readonly Action<T> _execute = null;
        readonly Predicate<T> _canExecute = null;

        #endregion

        #region Constructors
        /// <summary>
        /// Forwarding to RequerySuggested makes WPF re-run CanExecute on its own input and focus
        /// changes; nothing here raises the event directly.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled; otherwise a parameter "5" with T
            // as int arrives as 5.
            return _canExecute == null ? true : _canExecute((T)Convert.ChangeType(parameter, typeof(T)));
        }

        public void Execute(object parameter)
        {
            _execute((T)Convert.ChangeType(parameter, typeof(T)));
        }

        #endregion
    }

    
}
