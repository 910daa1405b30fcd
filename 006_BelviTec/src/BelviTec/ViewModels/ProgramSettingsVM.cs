/*
 * Backs a settings screen with editable copies of program settings read from a DsaClient, and
 * writes them back on save. The constructor and Discard load the same five values through the
 * property setters and then clear SettingsHaveChanged, because every setter marks the form as
 * changed. Save stores the values, switches the localization culture to the chosen language,
 * clears the changed flag and asks MainpageButtonsVM to recheck feedback. Commands are built
 * lazily as RelayCommand instances. Directory choices go through IDirectorySelector, so a caller
 * can pass its own selector in place of the dialog-based one.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using DSACore;
using DSACore.Models;
using BelviTec.repository;
using BelviTec.Properties;
using Microsoft.Win32;
using WPFLocalizeExtension.Engine;

namespace BelviTec.ViewModels
{
    public class ProgramSettingsVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies folder paths for the two change-directory commands; a null or blank answer
        /// leaves the current value as it is.
        /// </summary>
        private readonly IDirectorySelector _directorySelector;
        /// <summary>
        /// Used only by Save, which calls IsShowFeedbackChanged after each save.
        /// </summary>
        private readonly MainpageButtonsVM _mainpageButtonsVm;
        private int[] _concurrentDownloadOptions;

        private ObservableCollection<Language> _languageOptions;

        /// <summary>
        /// Set to true by every setter; it is reset to false only after loading in the constructor,
        /// in Discard and at the end of Save.
        /// </summary>
        private bool _settingsHaveChanged;
        private string _logDirectory;
        private string _downloadDirectory;
        private int _concurrentDownloads;
        private int _scanFrequency;
        private string _language;


        private RelayCommand _saveCommand;
        private RelayCommand _changeLogDirectoryCommand;
        private RelayCommand _changeDownloadDirectoryCommand;
        private RelayCommand _discardCommand;
        private RelayCommand _modifyLanternRockOptState;

        /// <summary>
        /// The parameterless form builds its own MainpageButtonsVM and a dialog-based
        /// DirectorySelector.
        /// </summary>
        public ProgramSettingsVM() : this(new MainpageButtonsVM(), new DirectorySelector())
        {

        }

        public ProgramSettingsVM(MainpageButtonsVM mainpageButtonsVm, IDirectorySelector directorySelector)
        {
            _directorySelector = directorySelector;
            _mainpageButtonsVm = mainpageButtonsVm;
            // The property setters run here, so each assignment raises PropertyChanged and sets
            // the changed flag, which is cleared again after the using block.
            using (var client = new DsaClient())
            {
                LogDirectory = client.GetStringSetting("LogDirectory");
                DownloadDirectory = Utility.GetDownloadDirectory(client);
                Language = client.GetStringSetting("Language");
                // A missing setting yields null, which falls back to one concurrent download, the
                // smallest value in ConcurrentDownloadOptions.
                ConcurrentDownloads = client.GetIntSetting("ConcurrentDownloads") ?? 1;
                // The enum is held as its integer value so it can bind to a plain int; Save casts
                // it back to AutoCheckScanFrequency.
                ScanFrequency = (int) client.GetAutoCheckScanFrequencySetting();
            }
            SettingsHaveChanged = false;
            Version = SelfVersion.DsaVersion;
        }

        public string Version { get; set; }


        public bool SettingsHaveChanged
        {
            get { return _settingsHaveChanged; }
            set
            {
                _settingsHaveChanged = value;
                RaisePropertyChanged("SettingsHaveChanged");
            }
        }

        /// <summary>
        /// Each setter below stores the value and sets SettingsHaveChanged to true even when the
        /// new value equals the old one, then notifies the view.
        /// </summary>
        public string LogDirectory
        {
            get { return _logDirectory; }
            set
            {
                _logDirectory = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("LogDirectory");
            }
        }

        public string DownloadDirectory
        {
            get { return _downloadDirectory; }
            set
            {
                _downloadDirectory = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("DownloadDirectory");
            }
        }

        

        public int ConcurrentDownloads
        {
            get { return _concurrentDownloads; }
            set
            {
                _concurrentDownloads = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("ConcurrentDownloads"
                );
            }
        }

        public int ScanFrequency
        {
            get { return _scanFrequency; }
            set
            {
                _scanFrequency = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("ScanFrequency"
                );
            }
        }

        public string Language
        {
            get { return _language; }
            set
            {
                _language = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("Language"
                );
            }
        }

        /// <summary>
        /// Built once, on first read. Each Name is the culture name that Save later passes to
        /// CultureInfo.GetCultureInfo, and NativeName is the display text.
        /// </summary>
        public ObservableCollection<Language> LanguageOptions
        {
            get
            {
                if (_languageOptions == null)
                {
                    _languageOptions = new ObservableCollection<Language>()
                    {
                        new Language() { Name = "en", NativeName = "English" },
                        new Language() { Name = "fr", NativeName = "Français" },
                        new Language() { Name = "de", NativeName = "Deutsch" },
                        new Language() { Name = "es", NativeName = "Español" },
                        new Language() { Name = "it", NativeName = "Italiano" },
                        new Language() { Name = "pt-BR", NativeName = "Português (Brasil)" },
                        new Language() { Name = "ko", NativeName = "한국어" },
                        new Language() { Name = "ja", NativeName = "日本語" },
                        new Language() { Name = "ru", NativeName = "Pусский" },
                        new Language() { Name = "zh-CN", NativeName = "简体中文" },
                        new Language() { Name = "zh-TW", NativeName = "繁體中文" }
                    };
                }
                return _languageOptions;
            }
        }

        /// <summary>
        /// The fixed choices 1 to 5 offered for ConcurrentDownloads, created on first read.
        /// </summary>
        public int[] ConcurrentDownloadOptions
        {
            get
            {
                if (_concurrentDownloadOptions == null)
                {
                    _concurrentDownloadOptions = new[] { 1, 2, 3, 4, 5 };
                }
                return _concurrentDownloadOptions;
            }
        }

        /// <summary>
        /// All values are written in one DsaClient scope before the culture is switched. If
        /// GetCultureInfo then throws for an unknown or null Language, the settings are already
        /// stored but SettingsHaveChanged stays true.
        /// </summary>
        public void Save()
        {
            using (var client = new DsaClient())
            {
                client.SetStringSetting("LogDirectory", LogDirectory);
                client.SetStringSetting("DownloadDirectory", DownloadDirectory);
                client.SetStringSetting("Language", Language);
                client.SetIntSetting("ConcurrentDownloads", ConcurrentDownloads);
                client.SetAutoCheckScanFrequencySetting((AutoCheckScanFrequency)ScanFrequency);
            }

            // This is needed in order to refresh the current culture
            // and make the xml language change to show on the fly without
            // having to restart the application
            CultureInfo.CurrentCulture.ClearCachedData();
            var selectedCulture = CultureInfo.GetCultureInfo(Language);
            // Assigning the culture here updates the UI text that is bound through the
            // LocalizeDictionary.
            LocalizeDictionary.Instance.Culture = selectedCulture;

            SettingsHaveChanged = false;

            // Force the check for Show Feedback
            _mainpageButtonsVm.IsShowFeedbackChanged();
        }


        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(param => Save());
                }
                return _saveCommand;
            }
        }

        /// <summary>
        /// Reloads the stored values and overwrites any unsaved edits. The setters mark the form as
        /// changed, so the flag is cleared afterwards.
        /// </summary>
        private void Discard()
        {
            using (var client = new DsaClient())
            {
                LogDirectory = client.GetStringSetting("LogDirectory");
                DownloadDirectory = Utility.GetDownloadDirectory(client);
                Language = client.GetStringSetting("Language");
                ConcurrentDownloads = client.GetIntSetting("ConcurrentDownloads") ?? 1;
                ScanFrequency = (int) client.GetAutoCheckScanFrequencySetting();
            }

            SettingsHaveChanged = false;
        }

        /// <summary>
        /// Reads the default value of a command key under HKEY_CLASSES_ROOT, choosing the 64-bit or
        /// 32-bit registry view to match the operating system. It starts that file if it exists and
        /// no process with a matching name is running.
        /// </summary>
        private void RunLanternRockOptExe()
        {
            string installLanternOptLocation = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64)
                    .OpenSubKey(@"CLSID\{6AD9E4EF-882C-4635-823B-A464A699B725}\Shell\Open\Command"))
                {
                    if (key != null)
                    {
                        installLanternOptLocation = ((key.GetValue(null) != null)
                            ? key.GetValue(null).ToString()
                            : installLanternOptLocation);
                    }
                }
            }
            else
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32)
                    .OpenSubKey(@"CLSID\{6AD9E4EF-882C-4635-823B-A464A699B725}\Shell\Open\Command"))
                {
                    if (key != null)
                    {
                        installLanternOptLocation = ((key.GetValue(null) != null)
                            ? key.GetValue(null).ToString()
                            : installLanternOptLocation);
                    }
                }
            }
            // File.Exists is tested against the whole stored string, so a launch happens only when
            // the value is exactly a file path. An absent key or value leaves the empty string,
            // and nothing starts.
            if (File.Exists(installLanternOptLocation))
            {
                // The file name without its extension is the search term; for example,
                // "C:\Tools\Opt.exe" becomes "Opt".
                if(!IsProcessOpen(Path.GetFileNameWithoutExtension(installLanternOptLocation)))
                {
                    Process.Start(installLanternOptLocation);
                }

            }
        }

        /// <summary>
        /// Matching is by substring, so with the name "Opt" a running process called "OptHelper"
        /// also counts as open. The method returns at the first match.
        /// </summary>
        private bool IsProcessOpen(string name)
        {
            //here we're going to get a list of all running processes on
            //the computer
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.Contains(name))
                {
                    //if the process is found to be running then we
                    //return a true
                    return true;
                }
            }
            //otherwise we return a false
            return false;
        }


        /// <summary>
        /// Like the other commands here, Discard has no canExecute predicate, so it is always
        /// enabled.
        /// </summary>
        public ICommand DiscardCommand
        {
            get
            {
                if (_discardCommand == null)
                {
                    _discardCommand = new RelayCommand(param => Discard());
                }
                return _discardCommand;
            }
        }

        public ICommand ModifyLanternRockOptState
        {
            get
            {
                if (_modifyLanternRockOptState == null)
                {
                    _modifyLanternRockOptState = new RelayCommand(param => RunLanternRockOptExe());
                }
                return _modifyLanternRockOptState;
            }
        }

        public ICommand ChangeLogDirectoryCommand
        {
            get
            {
                if (_changeLogDirectoryCommand == null)
                {
                    // The current path is passed in so the picker can open on it.
                    _changeLogDirectoryCommand  = new RelayCommand(param =>
                    {
                        var directory = _directorySelector.GetDirectory(LogDirectory);
                        if (!string.IsNullOrWhiteSpace(directory))
                        {
                            LogDirectory = directory;
                        }
                    });
                }
                return _changeLogDirectoryCommand;
            }
        }

        public ICommand ChangeDownloadDirectoryCommand
        {
            get
            {
                if (_changeDownloadDirectoryCommand == null)
                {
                    _changeDownloadDirectoryCommand = new RelayCommand(param =>
                    {

                        var directory = _directorySelector.GetDirectory(DownloadDirectory);

                        if (!string.IsNullOrWhiteSpace(directory))
                        {
                            DownloadDirectory = directory;
                        }
                    });
                }

                return _changeDownloadDirectoryCommand;
            }
        }

        /// <summary>
        /// If nothing is subscribed, raising the event does nothing.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Wraps a delegate as an ICommand. execute is required; canExecute is optional, and a null
    /// predicate means the command can always run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion

        #region Constructors

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Subscribers are forwarded to CommandManager.RequerySuggested, so WPF asks CanExecute
        /// again whenever it requeries command state; this command never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion

    }
}
