using System;
using System.Windows.Input;

namespace UIComponents
{
    /// <summary>
    /// A simple command that relays its functionality to other
    /// objects by invoking delegates. The default return value for the
    /// CanExecute method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        // Private fields
        private Action<object, object> execute;
        private Func<object, bool> canExecute;

        // Pass through to the manager so all necessary
        // conditions are verified
        public event EventHandler CanExecuteChanged
        {
            // There is no manual raise; CanExecute is re-evaluated only when WPF's CommandManager
            // suggests a requery.
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        #region Constructors

        /// <summary>
        /// The canExecute predicate is optional; leaving it null makes the command always
        /// executable.
        /// </summary>
        public RelayCommand(Action<object,object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <summary>
        /// Execution method with an explicit source
        /// </summary>
        public void Execute(object source, object parameter)
        {
            this.execute(source, parameter);
        }

        /// <summary>
        /// Execution method of the ICommand interface. The given value is passed as the first
        /// argument of the handler and null as the second
        /// </summary>
        public void Execute(object parameter)
        {
            // Handlers reached through ICommand must accept null as their second argument.
            this.execute(parameter, null);
        }
        #endregion
    }
}
