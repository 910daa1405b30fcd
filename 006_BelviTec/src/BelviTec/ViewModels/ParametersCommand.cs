using System;
using System.Windows.Input;

namespace BelviTec.ViewModels
{
    /// <summary>
    /// Can run whenever Function is set. Execute casts the parameter to T, so a mismatched type
    /// throws, and K is discarded.
    /// </summary>
    public class ParametersCommand<T, K> : ICommand
    {
        public Func<T, K> Function { get; set; } // Instance of a lambda function.

        public bool CanExecute(object parameter)
        {
            // If function was set, the command can execute.
            return (Function != null);
        }

        public void Execute(object parameter)
        {
            if (Function != null)
            {
                // Passing instance of argument to function and executing it.
                T arg = (T)parameter;
                Function(arg);
            }
        }
        
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
