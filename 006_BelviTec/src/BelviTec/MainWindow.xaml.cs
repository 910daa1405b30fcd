/*
 * Routed command handlers swap screens into MainContent, while one shared MainpageButtonsVM tracks
 * which section is selected and which buttons are enabled. At construction the window checks its
 * own version through DsaClient and opens either the home screen or the update screen, then a
 * one-second timer hides the splash. Search results flow from SearchService into a cached
 * available-drivers screen. The download and install screens are reused until a new search sets
 * _newSearchPerformed. An "InstallsPending" setting stored through DsaClient links a closing
 * prompt to a rescan offer on the next start.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using DSACore;
using BelviTec.repository;
using BelviTec.ViewModels;
using System.Windows.Threading;
using System.Windows.Controls;
using DSACore.Models;

namespace BelviTec
{
    /// <summary>
    /// Routed UI commands owned by MainWindow; each uses the same string for its text and its name.
    /// </summary>
    public static class Command
    {
        public static readonly RoutedUICommand ShowMain = new RoutedUICommand("Show Main", "Show Main", typeof(MainWindow));
        public static readonly RoutedUICommand ShowDownloads = new RoutedUICommand("Show Downloads", "Show Downloads", typeof(MainWindow));
        public static readonly RoutedUICommand ShowInstalls = new RoutedUICommand("Show Installs", "Show Installs", typeof(MainWindow));
        public static readonly RoutedUICommand ShowAvailableDrivers = new RoutedUICommand("Show Available Drivers", "Show Available Drivers", typeof(MainWindow));
        public static readonly RoutedUICommand ShowDownloadHistory = new RoutedUICommand("Show Download History", "Show Download History", typeof(MainWindow));
        public static readonly RoutedUICommand ShowSettings = new RoutedUICommand("Show Settings", "Show Settings", typeof(MainWindow));
        public static readonly RoutedUICommand ManualSearch = new RoutedUICommand("Manual Search", "Manual Search", typeof(MainWindow));
        public static readonly RoutedUICommand AutomaticSearch = new RoutedUICommand("Automatic Search", "Automatic Search", typeof(MainWindow));
        public static readonly RoutedUICommand SearchComponents = new RoutedUICommand("Search Components", "Search Components", typeof(MainWindow));
        public static readonly RoutedUICommand ShowHelp = new RoutedUICommand("Show Help", "Show Help", typeof(MainWindow));
        public static readonly RoutedUICommand ShowNewsLink = new RoutedUICommand("Show News", "Show News", typeof(MainWindow));
        public static readonly RoutedUICommand ShowPrivacyPolicy = new RoutedUICommand("Show Privacy Policy", "Show Privacy Policy", typeof(MainWindow));
        public static readonly RoutedUICommand ShowUpdateIduu = new RoutedUICommand("Show Update Iduu", "Show Update Iduu", typeof(MainWindow));
        public static readonly RoutedUICommand ShowFeedback = new RoutedUICommand("Show Feedback", "Show Feedback", typeof(MainWindow));
        public static readonly RoutedUICommand ShowOEMSupportPage = new RoutedUICommand("Show OEM Support Page", "Show OEM Support Page", typeof(MainWindow));
    }

    public partial class MainWindow
    {
        /// <summary>
        /// Fires once, because EndSplashScreen stops it on its first tick.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private readonly SearchService _searchService;
        private readonly IAvailableDriversService _availableDriversService;
        private readonly IDriverDownloadInstallService _driverDownloadInstallService;
        /// <summary>
        /// Cached screens: _currentAvailableDrivers stays null until a search returns results, and
        /// a null _currentInstallScreen means no install screen exists for the current search,
        /// which OnClose and Window_Closing both test.
        /// </summary>
        private AvailableDriversScreen _currentAvailableDrivers;
        private DownloadScreen _currentDownloadScreen;
        private InstallScreen _currentInstallScreen;
        /// <summary>
        /// Set by either search handler and cleared by ShowDownloads when it rebuilds the download
        /// screen.
        /// </summary>
        private bool _newSearchPerformed;
        private readonly MainpageButtonsVM _mainpageButtonsVm;
        private readonly DownloadManagerVM _downloadMangerVm;
        /// <summary>
        /// Assigned only when the version check reports a newer version; otherwise it stays null.
        /// </summary>
        private readonly DsaVersionDetails _latestDsaVersionDetails;

        public MainWindow()
        {
            InitializeComponent();
            CustomizeCloseFunction();
            ApplySkinFromMenuItem();
            // Initial button state before any screen is shown; the screen handlers below adjust it
            // further.
            _mainpageButtonsVm = new MainpageButtonsVM { MainSelected = false, AllowSettings = true, AllowDownloads = false, AllowInstalls = false, AllowFindDrivers = true, AllowMain = true, AllowHistory = true, IsManualSearch = true, AllowManualSearch = true };
            var version = new Version(SelfVersion.DsaVersion);

            bool isLatestVersion;

            // Any failure of the version check counts as being on the latest version, so an
            // unreachable service leads to the home screen instead of the update screen.
            try
            {
                using (var dsaClient = new DsaClient())
                {
                    isLatestVersion = dsaClient.IsLatestIduu(version);
                }
            }
            catch (Exception)
            {
                isLatestVersion = true;
            }

            if (isLatestVersion)
            {
                _mainpageButtonsVm.IsIduuUpdateAvailable = false;
                // Here IsIduuUpdateAvailable is false, so ShowMain's pending-install prompt does
                // not fire; EndSplashScreen handles that case after the splash.
                ShowMain(null, null);
            }
            else
            {
                using (var dsaClient = new DsaClient())
                {
                    _latestDsaVersionDetails = dsaClient.GetVersionDetails();
                }
                _mainpageButtonsVm.IsIduuUpdateAvailable = true;
                // The update screen replaces the home screen and disables all buttons.
                ShowUpdateIduu(null, null);
            }

            // The view model is bound only after the first screen is chosen; both branches above
            // already write to it directly.
            DataContext = _mainpageButtonsVm;

            // The services are created after the first screen has been shown, so neither ShowMain
            // nor ShowUpdateIduu may use them.
            _availableDriversService = new AvailableDriversService();
            _driverDownloadInstallService = new DriverDownloadInstallService();
            _searchService = new SearchService();
            // GoToInstalls is handed to the download manager as its callback for moving on to the
            // install screen.
            _downloadMangerVm = new DownloadManagerVM(_availableDriversService, _driverDownloadInstallService, _mainpageButtonsVm, GoToInstalls);

            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += EndSplashScreen;
            _timer.Start();

            // Switches are read only after the services exist, since AutomaticSearch uses
            // _searchService; args[0] is the program path, so only the first real argument is
            // checked, for example "--autoscan" starts a search at once, and any other argument is
            // ignored.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                if (args[1] == "--autoscan")
                {
                    AutomaticSearch(null, null);
                }
                else if (args[1] == "--settings")
                {
                    ShowSettings(null, null);
                }
            }
        }

        /// <summary>
        /// Timer tick handler that ends the one-second splash by revealing the header and content.
        /// </summary>
        private void EndSplashScreen(object sender, EventArgs e)
        {
            HeaderBar.Visibility = Visibility.Visible;
            MainContent.Visibility = Visibility.Visible;
            SplashScreen.Visibility = Visibility.Hidden;
            if (_timer.IsEnabled) _timer.Stop();
            using (DsaClient dsaClient = new DsaClient())
            {
                // The pending-install prompt here runs only when no self update is offered; when
                // one is, ShowMain carries the same check instead.
                if (!_mainpageButtonsVm.IsIduuUpdateAvailable && dsaClient.GetBoolSetting("InstallsPending") == true)
                    IduuReopened(dsaClient);
            }
        }
        private void CustomizeCloseFunction()
        {
            // Subscribes OnClose to the closing of the application's main window rather than to
            // this instance directly.
            Application.Current.MainWindow.Closing += OnClose;
        }

        /// <summary>
        /// Resolves a resource key through WPFLocalizeExtension; keys in this file take the form
        /// assembly:dictionary:key, here the BelviTec assembly and its Resources dictionary.
        /// </summary>
        public string GetLocalizedString(string key)
        {
            string resolvedString;

            WPFLocalizeExtension.Extensions.LocExtension locExtension = new WPFLocalizeExtension.Extensions.LocExtension(key);
            locExtension.ResolveLocalizedValue(out resolvedString);

            return resolvedString;
        }

        /// <summary>
        /// Loads the skin dictionary by a relative URI; nothing happens if the current application
        /// is not an App.
        /// </summary>
        private void ApplySkinFromMenuItem()
        {
            var uri = new Uri("./Resources/Skins/AppSkin.xaml", UriKind.Relative);
            (Application.Current as App)?.ApplySkin(uri);
        }

        /// <summary>
        /// Builds a fresh settings screen and view model on each visit; repeated commands while
        /// settings are already selected are ignored.
        /// </summary>
        private void ShowSettings(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mainpageButtonsVm.SettingsSelected == false)
            {
                _mainpageButtonsVm.SettingsSelected = true;
                _mainpageButtonsVm.AllowMain = true;
                var programSettingsScreen = new SettingsScreen { DataContext = new ProgramSettingsVM(_mainpageButtonsVm, new DirectorySelector()) };
                MainContent.Content = programSettingsScreen;
            }
        }

        /// <summary>
        /// Always rebuilds the screen from _latestDsaVersionDetails, hides the entry that leads
        /// back to it and turns off every button, so navigation stays locked while this screen is
        /// shown.
        /// </summary>
        private void ShowUpdateIduu(object sender, ExecutedRoutedEventArgs e)
        {
            IduuUpdateScreen iduuUpdateScreen = new IduuUpdateScreen { DataContext = new IduuUpdateVM(_latestDsaVersionDetails) };
            MainContent.Content = iduuUpdateScreen;
            _mainpageButtonsVm.MainSelected = false;
            _mainpageButtonsVm.IsShowUpdateIduuVisible = false;
            _mainpageButtonsVm.DisableAllButtons();
        }

        /// <summary>
        /// Does nothing if the home screen is already selected; otherwise resets button visibility
        /// for home and shows a new HomeScreen.
        /// </summary>
        private void ShowMain(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mainpageButtonsVm.MainSelected == false)
            {
                _mainpageButtonsVm.SetButtonVisibilityForHomeScreen();
                // The update entry reappears whenever an update was reported at startup.
                if (_mainpageButtonsVm.IsIduuUpdateAvailable)
                    _mainpageButtonsVm.IsShowUpdateIduuVisible = true;

                var homeScreen = new HomeScreen();
                MainContent.Content = homeScreen;
                using (DsaClient dsaClient = new DsaClient())
                {
                    if (_mainpageButtonsVm.IsIduuUpdateAvailable && dsaClient.GetBoolSetting("InstallsPending") == true)
                        IduuReopened(dsaClient);
                }
            }
        }

        /// <summary>
        /// Reuses the download screen across visits unless a search has run since it was built.
        /// </summary>
        private void ShowDownloads(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mainpageButtonsVm.DownloadsSelected == false)
            {
                _mainpageButtonsVm.DownloadsSelected = true;
                // The flag is captured before the reset below so Load still learns about the new
                // search; after AutomaticSearch the first visit calls Load(product, true) and
                // later visits Load(product, false).
                var performedNewSearch = _newSearchPerformed;
                if (_currentDownloadScreen == null || _newSearchPerformed)
                {
                    _currentDownloadScreen = new DownloadScreen { DataContext = _downloadMangerVm };
                    _newSearchPerformed = false;
                    // Dropping the install screen forces ShowInstalls to build one for the new
                    // search.
                    _currentInstallScreen = null;
                }
                _downloadMangerVm.Load(_searchService.CurrentlySelectedProduct, performedNewSearch);
                MainContent.Content = _currentDownloadScreen;
            }
        }

        /// <summary>
        /// Builds the install view model once from the current product and search results, then
        /// keeps it until ShowDownloads discards it after a new search.
        /// </summary>
        private void ShowInstalls(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mainpageButtonsVm.InstallsSelected == false)
            {
                _mainpageButtonsVm.InstallsSelected = true;
                if (_currentInstallScreen == null)
                    _currentInstallScreen = new InstallScreen { DataContext = new InstallManagerVM(_searchService.CurrentlySelectedProduct, _driverDownloadInstallService, _mainpageButtonsVm, _searchService.Results) };
                MainContent.Content = _currentInstallScreen;
            }
        }

        /// <summary>
        /// Posting through the dispatcher runs the switch on the UI thread later, and AllowInstalls
        /// is checked when the action runs rather than when it was queued.
        /// </summary>
        private void GoToInstalls()
        {
            Action showInstalls = () =>
            {
                if (_mainpageButtonsVm.AllowInstalls)
                {
                    ShowInstalls(null, null);
                }
            };
            Dispatcher.BeginInvoke(showInstalls, null);
        }

        private void ShowDownloadHistory(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mainpageButtonsVm.HistorySelected == false)
            {
                _mainpageButtonsVm.HistorySelected = true;
                _mainpageButtonsVm.AllowMain = true;
                var downloadHistoryScreen = new DownloadHistoryScreen
                {
                    DataContext = new DownloadHistoryVM(new DownloadHistoryService())
                };
                MainContent.Content = downloadHistoryScreen;
            }
        }

        /// <summary>
        /// Checks the API synchronously before leaving the current screen; if it is unreachable,
        /// only a message appears and the screen stays.
        /// </summary>
        private void AutomaticSearch(object sender, ExecutedRoutedEventArgs e)
        {
            bool isApiAvailable;
            using (var dsaClient = new DsaClient())
            {
                isApiAvailable = dsaClient.IsApiAvailable();
            }

            if (isApiAvailable)
            {
                _mainpageButtonsVm.SetButtonVisibilityAllVisible();
                _mainpageButtonsVm.FindDriversSelected = true;
                _newSearchPerformed = true;

                ShowBusy();
                // The search runs on a pool thread and the continuation runs on the context
                // captured here, which requires this method to be called on the UI thread. A
                // faulted search passes no result.
                Task.Factory.StartNew(() => 
                { 
                    return _searchService.AutomaticSearch(); 
                }).ContinueWith((result) => 
                { 
                    GoToSearchResults(result.Exception == null ? result.Result : null); 
                }, TaskScheduler.FromCurrentSynchronizationContext());
                // This runs right after the task starts, before any result, so the busy screen
                // shows the auto-search button state.
                _mainpageButtonsVm.SetButtonForAutoSearchPage();
            }
            else
            {
                ShowConnectionIssueDialog();
            }

        }

        /// <summary>
        /// Swaps in a spinner with all buttons disabled; screens shown later set the alignment back
        /// to Left.
        /// </summary>
        private void ShowBusy()
        {
            _mainpageButtonsVm.DisableAllButtons();
            var busyIndicator = new BusyIndicator();
            MainContent.Content = busyIndicator;
            MainContent.HorizontalAlignment = HorizontalAlignment.Center;
        }

        /// <summary>
        /// Same API check as AutomaticSearch, but the search itself is left to ManualSearchVM,
        /// which receives ShowBusy and GoToSearchResults to drive the busy screen and the results.
        /// </summary>
        private void ShowManualSearch(object sender, ExecutedRoutedEventArgs e)
        {
            bool isApiAvailable;
            using (var dsaClient = new DsaClient())
            {
                isApiAvailable = dsaClient.IsApiAvailable();
            }

            if (isApiAvailable)
            {
                _mainpageButtonsVm.SetButtonVisibilityAllVisible();
                _mainpageButtonsVm.ManualSearchSelected = true;
                _newSearchPerformed = true;
                var manualSelectionScreen = new ManualSelectionScreen
                {
                    DataContext = new ManualSearchVM(_searchService, ShowBusy, GoToSearchResults)
                };
                MainContent.Content = manualSelectionScreen;
                MainContent.HorizontalAlignment = HorizontalAlignment.Left;
                _mainpageButtonsVm.SetButtonForManualSearchPage();
            }
            else
            {
                ShowConnectionIssueDialog();
            }

        }

        /// <summary>
        /// This and the privacy, news, feedback and OEM-support handlers pass a localized address
        /// to Process.Start, so the address can differ per language.
        /// </summary>
        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {
             System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GetLocalizedString("BelviTec:Resources:Common_FAQ_URL")));
        }

        private void ShowPrivacyPolicy(object sender, ExecutedRoutedEventArgs e)
        {
             System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GetLocalizedString("BelviTec:Resources:Common_Privacy_Notice_URL")));
        }

        private void ShowNews(object sender, ExecutedRoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GetLocalizedString("BelviTec:Resources:Common_RssViewMessagesUrl")));
        }

        private void ShowConnectionIssueDialog()
        {
            MessageBox.Show(GetLocalizedString("BelviTec:Resources:Common_NoInternetConnection"), GetLocalizedString("BelviTec:Resources:Common_NoInternetConnectionCaption"), MessageBoxButton.OK);
        }

        private void ShowFeedback(object sender, ExecutedRoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GetLocalizedString("BelviTec:Resources:Common_Feedback_URL")));
        }

        private void ShowOEMSupportPage(object sender, ExecutedRoutedEventArgs e)
        {
             System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GetLocalizedString("BelviTec:Resources:AvailableDrivers_Generic_Notice_Url")));
        }

        /// <summary>
        /// Shared end point of both searches; a null result stands for a failed search.
        /// </summary>
        private void GoToSearchResults(SearchResult results)
        {
            _mainpageButtonsVm.ClearAllButtonSelections();
            // A failed search leaves the busy screen for the home screen.
            if (results == null)
            {
                ShowConnectionIssueDialog();
                ShowMain(null, null);
                return;
            }
            string downloadDirectory;
            using (var dsaClient = new DsaClient())
            {
                // The download directory comes from the settings read through DsaClient and seeds
                // the results screen.
                downloadDirectory = Utility.GetDownloadDirectory(dsaClient);
            }
            // Each call builds a new results screen, replacing the cached one that
            // ShowAvailableDrivers restores.
            _currentAvailableDrivers = new AvailableDriversScreen
            {
                DataContext = new AvailableDriversVM(results, downloadDirectory, _availableDriversService, _driverDownloadInstallService, new DirectorySelector(), _mainpageButtonsVm)
            };
            MainContent.Content = _currentAvailableDrivers;
            MainContent.HorizontalAlignment = HorizontalAlignment.Left;
            _mainpageButtonsVm.SetButtonForGoResultPage();

            // An empty driver list still shows the results screen, then a message box owned by
            // this window.
            if (results.Drivers.Count < 1)
            {
                MessageBox.Show(this, GetLocalizedString("BelviTec:Resources:AvailableDriversList_NoDriversDetected"), GetLocalizedString("BelviTec:Resources:HeaderBar_Intel"), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Opens a fixed web address rather than a localized one.
        /// </summary>
        private void SearchComponents(object sender, ExecutedRoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://downloadcenter.example/");
        }

        /// <summary>
        /// Restores the last results without searching again; it does nothing before the first
        /// successful search or when that section is already selected.
        /// </summary>
        private void ShowAvailableDrivers(object sender, ExecutedRoutedEventArgs e)
        {
            if (_currentAvailableDrivers != null && _mainpageButtonsVm.FindDriversSelected == false)
            {
                MainContent.Content = _currentAvailableDrivers;
                MainContent.HorizontalAlignment = HorizontalAlignment.Left;
                _mainpageButtonsVm.SetButtonForGoResultPage();
            }
        }

        /// <summary>
        /// Warns while downloads are counted, or while installs are counted with no install screen;
        /// Window_Closing covers installs with an install screen. Yes lets the close continue, No
        /// cancels it, and with no counts the close is left as is.
        /// </summary>
        private void OnClose(object sender, CancelEventArgs e)
        {
            if (_mainpageButtonsVm.DownloadCount > 0 || ((_mainpageButtonsVm.InstallCount > 0) && _currentInstallScreen == null))
            {

                MessageBoxResult result = MessageBox.Show(GetLocalizedString("BelviTec:Resources:Common_ExitWarningMessage"), GetLocalizedString("BelviTec:Resources:Common_ExitWarningCaption"), MessageBoxButton.YesNo, MessageBoxImage.Hand);
                if (result == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        #region PendingInstalls
        /// <summary>
        /// Asks when installs are counted, the install screen exists and no pending flag is stored,
        /// for example InstallCount 2 with the install screen open; Yes stores InstallsPending so
        /// the next start offers a rescan, No clears it, and Cancel or dismissing the dialog keeps
        /// the window open.
        /// </summary>
        public void Window_Closing(object sender, CancelEventArgs e)
        {
            using (DsaClient dsaClient = new DsaClient())
            {
                bool installPending = dsaClient.GetBoolSetting("InstallsPending") == true;
                if (_mainpageButtonsVm.InstallCount > 0 && _currentInstallScreen != null && !installPending)
                {
                    var result = MessageBox.Show(GetLocalizedString("BelviTec:Resources:Common_WindowClosingMessage"), GetLocalizedString("BelviTec:Resources:Common_ExitWarningCaption"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            dsaClient.SetBoolSetting("InstallsPending", true);
                            break;
                        case MessageBoxResult.No:
                            dsaClient.SetBoolSetting("InstallsPending", false);
                            break;
                        default:
                            e.Cancel = true;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Offers a new automatic search after a restart with pending installs; the flag is cleared
        /// whatever the answer, so the offer appears once.
        /// </summary>
        private void IduuReopened(DsaClient dsaClient)
        {
            var result = MessageBox.Show(GetLocalizedString("BelviTec:Resources:Common_IduuReopenedMessage"), GetLocalizedString("BelviTec:Resources:Common_ExitWarningCaption"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
                AutomaticSearch(null, null);
            dsaClient.SetBoolSetting("InstallsPending", false);
        }
        #endregion
        /// <summary>
        /// Shows the auto-check notice only until it has been acknowledged once; a stored value
        /// that does not parse as a boolean counts as false.
        /// </summary>
        private void MainWindow_OnContentRendered(object sender, EventArgs e)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            bool autoCheckNotified;
            bool.TryParse(configuration.AppSettings.Settings["AutoCheckNotified"].Value, out autoCheckNotified);
            if (autoCheckNotified == false)
            {
                MessageBox.Show(GetLocalizedString("BelviTec:Resources:AutoCheckNotified"), GetLocalizedString("BelviTec:Resources:HeaderBar_Intel"), MessageBoxButton.OK);
                using (var dsaClient = new DsaClient())
                {
                    // Acknowledging the notice also sets the automatic scan to weekly.
                    dsaClient.SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency.Weekly);
                }
                configuration.AppSettings.Settings["AutoCheckNotified"].Value = "true";
                // Writing "true" back to the executable's configuration makes later runs skip the
                // notice; Modified saves only the changed settings.
                configuration.Save(ConfigurationSaveMode.Modified);
            }
        }
    }
}
