/*
 * Launches the executable whose path RegistryHelper.DcaExecutablePath returns, but only when that
 * file exists and no running process name contains its file name; any exception is logged rather
 * than rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using DSAUtility;

namespace DSATray
{
    public class DcaToggleOptInCommand : ICommand
    {
        public void Execute(object parameter)
        {
            try
            {
                string executionPath = RegistryHelper.DcaExecutablePath();

                // Process names carry no extension, so the file name is stripped of it before
                // matching; for example, C:\x\Tool.exe is checked as Tool.
                if (File.Exists(executionPath) && !IsProcessOpen(Path.GetFileNameWithoutExtension(executionPath)))
                {
                    Process.Start(executionPath);
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Unable to run ICIP OptIn/OptOut Command. Exception", ex, GetType(), string.Empty, "Execute");
            }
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

        private bool IsProcessOpen(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                // This is a case-sensitive substring test, so a running process named ToolHelper
                // also counts as open for Tool and blocks the launch.
                if (clsProcess.ProcessName.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
