/*
 * Handles tray requests to show settings or start an automatic search. When the main window is
 * busy, meaning unsaved settings, a search in progress, downloads running or all paused, or
 * installs running, it only shows the window. Otherwise it runs the main window's routed command
 * binding with the matching name.
 */
using BelviTec.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelviTec.TrayCommunication
{
    public class Tray : ITray
    {
        /// <summary>
        /// These must equal the Name of a RoutedCommand bound on the main window; with no match,
        /// ExecuteCommand does nothing.
        /// </summary>
        private const string SHOW_SETTINGS = "Show Settings";
        private const string AUTOMATIC_SEARCH = "Automatic Search";

        public void ShowSettings()
        {
            if (DsaDesktopIsBusy())
            {
                ShowWindow();
            }
            else
            {
                ExecuteCommand(SHOW_SETTINGS);
            }
        }

        public void StartAutoScan()
        {
            if (DsaDesktopIsBusy())
            {
                ShowWindow();
            }
            else
            {
                ExecuteCommand(AUTOMATIC_SEARCH);
            }
        }

        //busy - checking for downloads and installs (user may be dragging drivers to InstallQueue)
        private bool DsaDesktopIsBusy()
        {
            // The casts assume the main window's DataContext is MainpageButtonsVM and each
            // screen's DataContext has its view model type; any mismatch throws
            // InvalidCastException.
            MainpageButtonsVM menuViewModel = (MainpageButtonsVM)Application.Current.MainWindow.DataContext;

            if (menuViewModel.SettingsSelected)
            {
                ContentControl cc = GetContentControl();
                if (cc.Content is SettingsScreen && ((ProgramSettingsVM)((SettingsScreen)cc.Content).DataContext).SettingsHaveChanged)
                {
                    return true;
                }
            }

            if (menuViewModel.FindDriversSelected && !menuViewModel.ManualSearchSelected && GetContentControl().Content is BusyIndicator)
            {
                return true;
            }

            if (menuViewModel.ManualSearchSelected && GetContentControl().Content is BusyIndicator)
            {
                return true;
            }

            if (menuViewModel.DownloadsVisible || menuViewModel.InstallsVisible)
            {
                ContentControl cc = GetContentControl();

                if (cc.Content is DownloadScreen)
                {
                    var downloadDriverList = ((DownloadManagerVM)((DownloadScreen)cc.Content).DataContext).DownloadList;

                    // Downloads count as busy while any one is running or all of them are paused.
                    if (downloadDriverList.IsAnyDownloading || downloadDriverList.IsAllPause)
                    {
                        return true;
                    }
                }

                else if (cc.Content is InstallScreen && ((InstallManagerVM)((InstallScreen)cc.Content).DataContext).InstallList.InstallRunning)
                {
                    return true;
                }
            }

            return false;
        }

        private void ExecuteCommand(string commandName)
        {
            CommandBindingCollection bindings = ((MainWindow)Application.Current.MainWindow).CommandBindings;

            foreach (CommandBinding binding in bindings)
            {
                // Every binding with this name is executed, not just the first; a binding whose
                // command is not a RoutedCommand makes the cast throw.
                if (((RoutedCommand)(binding.Command)).Name == commandName)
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
            // Screen content is the second child of the DockPanel that forms the main window's
            // content.
            return (ContentControl)((DockPanel)(Application.Current.MainWindow.Content)).Children[1];
        }
    }
}
