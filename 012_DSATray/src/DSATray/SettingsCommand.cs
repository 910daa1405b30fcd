using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DSAUtility;

namespace DSATray
{
    internal class SettingsCommand : ICommand
    {
        //Show the Setting Form
        public void Execute(object parameter)
        {
            try
            {
                //check if settings form is open, show it, else create new object
                if (Application.Current.Windows.OfType<SettingsScreen>().Any())
                {
                    // Select the settings window.
                    Application.Current.Windows.OfType<SettingsScreen>().First().Show();
                }
                else
                {
                    var settings = new SettingsScreen();
                    settings.Show();
                }
            }
            //If there is an error opening the setting window,Display an Error
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), string.Empty, "Execute");
                // DefaultDesktopOnly shows the box on the active desktop even without an owner
                // window.
                MessageBox.Show(DSATray.Resources.Resources.Settings_OpenWindowFailure, DSATray.Resources.Resources.Settings, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                // Closes a partly created settings window after the error, so a later click builds
                // a fresh one instead of reusing the failed window.
                if (Application.Current.Windows.OfType<SettingsScreen>().Any())
                {
                    Application.Current.Windows.OfType<SettingsScreen>().First().Close();
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Always executable, so no change notifications are kept.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
