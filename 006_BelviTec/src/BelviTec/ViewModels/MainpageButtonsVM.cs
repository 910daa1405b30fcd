/*
 * Holds the state of the main page's navigation buttons for data binding: which button is
 * selected, which are enabled, whether the download and install buttons are shown and their
 * counts, plus flags for update and feedback visibility. The selection properties keep at most one
 * button selected, because setting any of them to true clears the other six through their own
 * setters. Each SetButton method applies a fixed set of enabled, selected and visible flags for
 * one screen. Every property with a backing field raises a change notification, so bound controls
 * refresh.
 */
namespace BelviTec.ViewModels
{
    /// <summary>
    /// RaisePropertyChanged comes from NotifyPropertyChangedBase. No setter compares the old and
    /// new values, so assigning the same value still raises a notification.
    /// </summary>
    public class MainpageButtonsVM : NotifyPropertyChangedBase
    {
        #region private fields

        /// <summary>
        /// Selection flags. At most one is true, as long as they are changed only through the
        /// properties below.
        /// </summary>
        private bool _mainSelected;
        private bool _installsSelected;
        private bool _downloadsSelected;
        private bool _findDriversSelected;
        private bool _settingsSelected;
        private bool _historySelected;
        private bool _manualSearchSelected;

        /// <summary>
        /// Enabled flags. IsAllButtonsDisabled reads them together, and SetStatus,
        /// DisableAllButtons and the SetButton methods write them in bulk.
        /// </summary>
        private bool _allowInstalls;
        private bool _allowDownloads;
        private bool _allowFindDrivers;
        private bool _allowSettings;
        private bool _allowMain;
        private bool _allowHistory;
        private bool _allowManualSearch;

        /// <summary>
        /// Badge and visibility state for the download and install buttons, plus the manual-search
        /// mode flag.
        /// </summary>
        private bool _isManualSearch;
        private int _downloadCount;
        private int _installCount;
        private bool _downloadsVisible;
        private bool _installsVisible;

        /// <summary>
        /// Backing field for IsShowUpdateIduuVisible.
        /// </summary>
        private bool _isShowUpdateIduuVisible;

        #endregion

        /// <summary>
        /// Read once from SelfVersion.DsaVersion when the instance is constructed. It has no setter
        /// and raises no notification.
        /// </summary>
        public string Version { get; } = SelfVersion.DsaVersion;

        #region helpers

        /// <summary>
        /// Sets all seven selection flags to false and raises seven notifications. The order does
        /// not matter, because setting a flag to false never clears the others.
        /// </summary>
        public void ClearAllButtonSelections()
        {
            MainSelected = false;
            InstallsSelected = false;
            DownloadsSelected = false;
            FindDriversSelected = false;
            SettingsSelected = false;
            HistorySelected = false;
            ManualSearchSelected = false;
        }

        #region button clicked properties

        /// <summary>
        /// Setting true clears the other six flags. Each of those setters runs with false, so the
        /// cascade stops after one level. Setting false leaves the other flags as they are. The six
        /// properties below repeat this pattern, each clearing every flag but its own.
        /// </summary>
        public bool MainSelected { get { return _mainSelected; } set { _mainSelected = value; RaisePropertyChanged(nameof(MainSelected)); if (_mainSelected) { InstallsSelected = false; DownloadsSelected = false; FindDriversSelected = false; SettingsSelected = false; HistorySelected = false; ManualSearchSelected = false; } } }
        public bool InstallsSelected { get { return _installsSelected; } set { _installsSelected = value; RaisePropertyChanged(nameof(InstallsSelected)); if (_installsSelected) { MainSelected = false; DownloadsSelected = false; FindDriversSelected = false; SettingsSelected = false; HistorySelected = false; ManualSearchSelected = false; } } }
        public bool DownloadsSelected { get { return _downloadsSelected; } set { _downloadsSelected = value; RaisePropertyChanged(nameof(DownloadsSelected)); if (_downloadsSelected) { MainSelected = false; InstallsSelected = false; FindDriversSelected = false; SettingsSelected = false; HistorySelected = false; ManualSearchSelected = false; } } }
        public bool FindDriversSelected { get { return _findDriversSelected; } set { _findDriversSelected = value; RaisePropertyChanged(nameof(FindDriversSelected)); if (_findDriversSelected) { MainSelected = false; InstallsSelected = false; SettingsSelected = false; DownloadsSelected = false; HistorySelected = false; ManualSearchSelected = false; } } }
        public bool SettingsSelected { get { return _settingsSelected; } set { _settingsSelected = value; RaisePropertyChanged(nameof(SettingsSelected)); if (_settingsSelected) { MainSelected = false; DownloadsSelected = false; InstallsSelected = false; FindDriversSelected = false; HistorySelected = false; ManualSearchSelected = false; } } }
        public bool HistorySelected { get { return _historySelected; } set { _historySelected = value; RaisePropertyChanged(nameof(HistorySelected)); if (_historySelected) { InstallsSelected = false; DownloadsSelected = false; FindDriversSelected = false; SettingsSelected = false; MainSelected = false; ManualSearchSelected = false; } } }

        public bool ManualSearchSelected { get { return _manualSearchSelected; } set { _manualSearchSelected = value; RaisePropertyChanged(nameof(ManualSearchSelected)); if (_manualSearchSelected) { InstallsSelected = false; DownloadsSelected = false; FindDriversSelected = false; SettingsSelected = false; MainSelected = false; HistorySelected = false; } } }

        #endregion

        #region buttons enabled properties

        /// <summary>
        /// Plain enabled flags with no effect on each other. SetStatus never writes AllowInstalls,
        /// so only DisableAllButtons and the SetButton methods change it.
        /// </summary>
        public bool AllowInstalls { get { return _allowInstalls; } set { _allowInstalls = value; RaisePropertyChanged(nameof(AllowInstalls)); } }
        public bool AllowDownloads { get { return _allowDownloads; } set { _allowDownloads = value; RaisePropertyChanged(nameof(AllowDownloads)); } }
        public bool AllowFindDrivers { get { return _allowFindDrivers; } set { _allowFindDrivers = value; RaisePropertyChanged(nameof(AllowFindDrivers)); } }
        public bool AllowSettings { get { return _allowSettings; } set { _allowSettings = value; RaisePropertyChanged(nameof(AllowSettings)); } }
        public bool AllowMain { get { return _allowMain; } set { _allowMain = value; RaisePropertyChanged(nameof(AllowMain)); } }
        public bool AllowHistory { get { return _allowHistory; } set { _allowHistory = value; RaisePropertyChanged(nameof(AllowHistory)); } }
        public bool AllowManualSearch { get { return _allowManualSearch; } set { _allowManualSearch = value; RaisePropertyChanged(nameof(AllowManualSearch)); } }

        #endregion

        #region button badge-related properties

        /// <summary>
        /// SetButtonForManualSearchPage and SetButtonVisibilityForHomeScreen set IsManualSearch to
        /// true, and SetButtonForAutoSearchPage sets it to false. The counts accept any int,
        /// including zero or negative values, with no clamping.
        /// </summary>
        public bool IsManualSearch { get { return _isManualSearch; } set { _isManualSearch = value; RaisePropertyChanged(nameof(IsManualSearch)); } }
        public int DownloadCount { get { return _downloadCount; } set { _downloadCount = value; RaisePropertyChanged(nameof(DownloadCount)); } }
        public int InstallCount { get { return _installCount; } set { _installCount = value; RaisePropertyChanged(nameof(InstallCount)); } }
        public bool DownloadsVisible { get { return _downloadsVisible; } set { _downloadsVisible=value; RaisePropertyChanged(nameof(DownloadsVisible)); } }
        public bool InstallsVisible { get { return _installsVisible; } set { _installsVisible=value; RaisePropertyChanged(nameof(InstallsVisible)); } }

        public string BackgroundColor => "#0071C5";
        #endregion

        #region Button Control Methods

        //sets the general button status
        public void SetStatus(bool isEnabled)
        {
            //if the user was able to accept updates, do not disable the download button until they've updated
            if (DownloadsSelected && !isEnabled)
                AllowDownloads= true;
            else AllowDownloads = isEnabled;

            // These five flags follow isEnabled directly. For example, SetStatus(false) while
            // Downloads is selected turns these five off but leaves AllowDownloads true, so
            // IsAllButtonsDisabled still returns false.
            AllowHistory = isEnabled;
            AllowMain = isEnabled;
            AllowFindDrivers = isEnabled;
            AllowSettings = isEnabled;
            AllowManualSearch = isEnabled;
        }

        public bool IsAllButtonsDisabled()
        {
            // True only when all seven enabled flags are false, including AllowInstalls, which
            // SetStatus leaves alone.
            return !(AllowDownloads || AllowInstalls || AllowHistory || AllowMain || AllowFindDrivers || AllowSettings || AllowManualSearch);
        }

        public void DisableAllButtons()
        {
            // The chained assignment runs right to left: AllowManualSearch is set first and
            // AllowDownloads last. Each setter receives false and raises its own notification.
            AllowDownloads = AllowInstalls = AllowHistory = AllowMain = AllowFindDrivers = AllowSettings = AllowManualSearch = false;
        }

        //set the status of each button to what it needs to be from GoResultPage.cs
        public void SetButtonForGoResultPage()
        {
            // Downloads are disabled before DownloadsSelected is cleared below. Once that flag is
            // cleared, a later SetStatus(false) no longer keeps AllowDownloads enabled.
            AllowDownloads = false;
            AllowInstalls = false;
            AllowFindDrivers = true;
            AllowMain = true;
            AllowSettings = true;
            AllowHistory = true;

            //clear the Downloads button for reacquisition
            DownloadsSelected = false;

            //after 2.7, enable the Manual Search Button always
            AllowManualSearch = true;

        }

        /// <summary>
        /// Leaves AllowSettings, AllowHistory, AllowDownloads and AllowManualSearch unchanged.
        /// </summary>
        public void SetButtonForManualSearchPage()
        {
            AllowMain = true;
            AllowInstalls = false;
            AllowFindDrivers = true;

            //mark it as manual search
            IsManualSearch = true;

            // FindDriversSelected is set first, and then ManualSearchSelected's setter clears it.
            // Only ManualSearchSelected ends up true, and both steps raise notifications.
            FindDriversSelected = true;
            ManualSearchSelected = true;
        }

        public void SetButtonForAutoSearchPage()
        {
            // Selecting FindDrivers clears every other selection flag, including
            // ManualSearchSelected. The enabled flags are left untouched.
            IsManualSearch = false;
            FindDriversSelected = true;
        }

        public void SetButtonVisibilityForHomeScreen()
        {
            // Main is selected while AllowMain is set to false, so Main is both the selected
            // button and a non-enabled one. Downloads and installs are hidden rather than
            // disabled, and SetButtonVisibilityAllVisible shows them again.
            MainSelected = true;
            AllowMain = false;
            AllowSettings = true;
            AllowFindDrivers = true;
            AllowHistory = true;

            IsManualSearch = true;
            AllowManualSearch = true;

            DownloadsVisible = false;
            InstallsVisible = false;
        }


        public void SetButtonVisibilityAllVisible()
        {
            DownloadsVisible = true;
            InstallsVisible = true;
        }

        #endregion

        /// <summary>
        /// Auto-property with no change notification, so bindings do not see values assigned after
        /// they first read it.
        /// </summary>
        public bool IsIduuUpdateAvailable { get; set; }

        public bool IsShowUpdateIduuVisible
        {
            get
            {
                return _isShowUpdateIduuVisible;
            }
            set
            {
                _isShowUpdateIduuVisible = value;
                // The name is passed as a string literal rather than with nameof, so it must be
                // kept in step if the property is renamed.
                RaisePropertyChanged("IsShowUpdateIduuVisible");
            }
        }

        /// <summary>
        /// Computed on every read. It opens a DsaClient and passes the stored language setting and
        /// the current UI culture name to GetSupportedLanguage. It converts that result with
        /// GetSupportedLanguageString and returns true only when the string is exactly "en"
        /// (ordinal, case-sensitive). Nothing is cached, so bindings re-read it only when
        /// IsShowFeedbackChanged is called.
        /// </summary>
        public bool IsShowFeedback
        {
            get
            {
                var supportedLanguage = "";
                // The client is disposed when the using block ends, before the comparison runs.
                using (DsaClient dsaClient = new DsaClient())
                {
                    var currentLangSetting = dsaClient.GetLanguageSetting();
                    var language = dsaClient.GetSupportedLanguage(currentLangSetting, System.Globalization.CultureInfo.CurrentUICulture.Name);
                    supportedLanguage = dsaClient.GetSupportedLanguageString(language);
                }
                return supportedLanguage == "en";
            }
        }

        /// <summary>
        /// Raises the notification for IsShowFeedback so that bindings run its getter again.
        /// </summary>
        public void IsShowFeedbackChanged()
        {
            RaisePropertyChanged("IsShowFeedback");
        }

        #endregion

    }
}
