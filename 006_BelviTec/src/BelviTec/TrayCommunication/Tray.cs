/*
 * Routes tray requests to the main window. Each public method first asks DsaDesktopIsBusy whether
 * the shown screen has unsaved settings, a running scan, or active or paused downloads, or a
 * running install. If it is not busy, the method runs the routed command of that name from the
 * main window's command bindings; otherwise it only shows the window. All state is read from
 * Application.Current.MainWindow, its DataContext and its DockPanel layout, so these must exist
 * before any call.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelviTec.ViewModels;

namespace BelviTec.TrayCommunication
{
    /// <summary>
    /// Executes the commands sent from the Tray of the program
    /// </summary>
    public class Tray : ITray
    {
        /// <summary>
        /// These texts must equal the Name of a RoutedUICommand bound on the main window, because
        /// ExecuteCommand matches bindings by that name.
        /// </summary>
        private const string SHOW_SETTINGS = "Show Settings";
        private const string AUTOMATIC_SEARCH = "Automatic Search";

        /// <summary>
        /// Shows setting screen of the UI
        /// </summary>
        public void ShowSettings()
        {
            if (!DsaDesktopIsBusy())
            {
                ExecuteCommand(SHOW_SETTINGS);
            }
            else
            {
                ShowWindow();
            }        
        }

        /// <summary>
        /// Starts automatic scan of the system
        /// </summary>
        public void StartAutoScan()
        {
            if (!DsaDesktopIsBusy())
            {
                ExecuteCommand(AUTOMATIC_SEARCH);
            }
            else
            {
                ShowWindow();
            }
        }

        /// <summary>
        /// Checks the busy cases in order and returns true at the first match; the flags on
        /// MainpageButtonsVM only choose which screen type to test for.
        /// </summary>
        private bool DsaDesktopIsBusy()
        {
            MainpageButtonsVM buttonsVM = (MainpageButtonsVM)Application.Current.MainWindow.DataContext;

            //Settings busy
            if (buttonsVM.SettingsSelected)
            {
                ContentControl mainContent = GetContentControl();

                // A settings flag while another screen is shown does not count as busy.
                if (mainContent.Content is SettingsScreen)
                {
                    SettingsScreen settingsScreen = (SettingsScreen)mainContent.Content;
                    ProgramSettingsVM settingsVM = (ProgramSettingsVM)settingsScreen.DataContext;

                    if (settingsVM.SettingsHaveChanged)
                    {
                        return true;
                    }
                }
            }

            //Scan busy
            if (buttonsVM.FindDriversSelected && 
                !buttonsVM.ManualSearchSelected && 
                GetContentControl().Content is BusyIndicator)
            {
                return true;
            }

            // Manual search with a BusyIndicator is busy whatever FindDriversSelected is.
            if (buttonsVM.ManualSearchSelected && GetContentControl().Content is BusyIndicator)
            {
                return true;
            }

            //Downloads busy
            if (buttonsVM.DownloadsVisible || buttonsVM.InstallsVisible)
            {
                ContentControl mainContent = GetContentControl();
               
                if (mainContent.Content is DownloadScreen)
                {
                    DownloadScreen downloadScreen = (DownloadScreen)mainContent.Content;
                    DownloadManagerVM downloadVM = (DownloadManagerVM)downloadScreen.DataContext;
                    DownloadDriverListVM downloadList = downloadVM.DownloadList;

                    // Pausing every download still counts as busy.
                    if (downloadList.IsAnyDownloading || downloadList.IsAllPause)
                    {
                        return true;
                    }
                }

                if (mainContent.Content is InstallScreen)
                {
                    InstallScreen installScreen = (InstallScreen)mainContent.Content;
                    InstallManagerVM installVM = (InstallManagerVM)installScreen.DataContext;
                    InstallDriverListVM installList = installVM.InstallList;

                    if (installList.InstallRunning)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void ExecuteCommand(string commandName)
        {
            var window = (MainWindow)Application.Current.MainWindow;

            // Executes every binding whose name matches, passing a new object as parameter.
            foreach (CommandBinding binding in window.CommandBindings)
            {
                if (((RoutedUICommand)binding.Command).Name == commandName)
                {
                    binding.Command.Execute(new object());
                }
            }
        }

        private void ShowWindow()
        {
            Application.Current.MainWindow.Show();
        }

        private ContentControl GetContentControl()
        {
            DockPanel mainDock = (DockPanel)Application.Current.MainWindow.Content;
            // Expects the window content to be a DockPanel whose second child hosts the current
            // screen; another layout makes these casts or the index fail.
            return (ContentControl)mainDock.Children[1];
        }
    }
}
