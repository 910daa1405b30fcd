using System;
using System.Diagnostics;
using System.Windows.Input;
using DSAUtility;

namespace DSATray
{
    internal class CheckForDriversCommand : ICommand
    {
        public void Execute(object parameter)
        {
            // Picks the production driver-check page when Common.IsProdBuild() is true,
            // otherwise the beta page; the URL is handed to the shell to open.
            Process.Start(Common.IsProdBuild() ? DSATray.Resources.Resources.DsaUrl : DSATray.Resources.Resources.DsaBetaUrl);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// CanExecute is constant, so the event is never raised and handlers are dropped.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
