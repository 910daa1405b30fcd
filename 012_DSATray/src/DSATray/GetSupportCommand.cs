/*
 * Opens the SupportUrl resource through the shell; since it is always executable, it keeps no
 * CanExecuteChanged handlers and never raises the event.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace DSATray
{
    public class GetSupportCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Process.Start(DSATray.Resources.Resources.SupportUrl);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
