/*
 * Wraps a parameterless Action as an ICommand for WPF bindings; any command parameter is ignored.
 */
using System;
using System.Windows.Input;

namespace MW_ERP_Integration
{
    /// <summary>
    /// ICommand that runs one action; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Handlers are attached to CommandManager's global RequerySuggested event rather than kept
        /// by this object.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
