/*
 * Opens the FAQUrl resource through the shell with Process.Start; CanExecute always returns true,
 * so CanExecuteChanged keeps no handlers and never fires.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace DSATray
{
    internal class FrequentlyAskedQuestionsCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Process.Start(DSATray.Resources.Resources.FAQUrl);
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
