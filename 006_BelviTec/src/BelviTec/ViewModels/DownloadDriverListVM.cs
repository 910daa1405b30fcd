/*
 * Drives the driver download list screen. It builds rows from the drivers the available-drivers
 * service reports as downloading, and relays per-row and bulk pause, resume, retry and cancel
 * commands to the download service. It also updates rows from the service's progress and stopped
 * events. Commands and handlers both change row Status and then recompute the IsAnyDownloading and
 * IsAllPause summary flags and the main page download count. Within this class the row collection
 * is created only by Load with newSearchPerformed true. Ext formats byte counts with localized
 * unit suffixes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DSACore;
using DSACore.Models;
using BelviTec.repository;

namespace BelviTec.ViewModels
{
    public class DownloadDriverListVM : NotifyPropertyChangedBase
    {
        #region Member Vars
        private readonly IDriverDownloadInstallService _driversDownloadService;
        private readonly MainpageButtonsVM _mainpageButtonsVM;
        /// <summary>
        /// Callback supplied by the creator and invoked at the end of InstallSelected.
        /// </summary>
        private readonly Action _showInstalls;
        /// <summary>
        /// Guards DownloadDriverListVMs while Load merges rows and while the event handlers look
        /// rows up; the stopped handler allows for being called off the UI thread.
        /// </summary>
        private readonly object _DownloadDriverLock = new object();

        private RelayCommand _pauseItemDriverCommand;
        private RelayCommand _resumItemDriverCommand;
        private RelayCommand _retryItemDriverCommand;
        private RelayCommand _cancelItemDriverCommand;
        private RelayCommand _cancelAllCommand;
        private RelayCommand _pauseAllCommand;
        private RelayCommand _resumeAllCommand;
        private RelayCommand _installSelectedCommand;
        private RelayCommand _backToAvailableDriversCommand;
        private RelayCommand _OpenDownloadFolder;

        private readonly IAvailableDriversService _availableDriversService;
        #endregion Member Vars

        private bool _isAllPause;
        private bool _isAnyDownloading;
        private bool _isOkForInstall;
        /// <summary>
        /// Serializes PauseAll with the progress handler. A progress event therefore cannot set a
        /// row back to Downloading while PauseAll is marking rows Paused.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Stores the dependencies and subscribes to the download service's events right away
        /// through BindItemDriverCommand.
        /// </summary>
        public DownloadDriverListVM(IAvailableDriversService availableDriversService, IDriverDownloadInstallService driversDownloadService, MainpageButtonsVM mainpageButtonsVm, Action showInstalls)
        {
            _mainpageButtonsVM = mainpageButtonsVm;
            _availableDriversService = availableDriversService;
            _showInstalls = showInstalls;
            _driversDownloadService = driversDownloadService;

            BindItemDriverCommand();
        }

        public AvailableDriversHeaderVM AvailableDriversHeaderVM { get; set; }

        /// <summary>
        /// With newSearchPerformed the row collection is replaced. Otherwise existing rows are kept
        /// and only drivers whose FileUrl matches no row's DriverId are appended, so repeated calls
        /// do not duplicate rows or reset their progress.
        /// </summary>
        public void Load(bool newSearchPerformed)
        {
            lock (_DownloadDriverLock)
            {
                if (newSearchPerformed)
                {
                    DownloadDriverListVMs = new ObservableCollection<DownloadDriverDetails>();
                }
                var downloadDriverList = _availableDriversService.GetDownloadingDrivers();
                foreach (var driver in downloadDriverList)
                {
                    if (DownloadDriverListVMs.All(ddlvm => ddlvm.DriverId != driver.FileUrl))
                    {
                        // The initializer assigns Status before IsComplete and IsSelectable. The
                        // Status setter therefore sees IsSelectable as false, and its IsComplete
                        // is then overwritten by the service's IsDownloaded flag.
                        var availableDriver = new DownloadDriverDetails
                        {
                            Date = driver.ReleaseDate,
                            Description = driver.Name,
                            Version = driver.Version,
                            FileName = driver.FileName,
                            Status = ConvertDriverStatus(driver.ThreadedDownload.DownloadState),
                            Progress = 0,
                            IsComplete = driver.ThreadedDownload.IsDownloaded,
                            DriverId = driver.FileUrl,
                            IsSelectable = !_mainpageButtonsVM.IsManualSearch
                        };
                        // Preselects a finished download only outside a manual search. For
                        // example, an automatic search with IsDownloaded true gives a selected
                        // row, while a manual search never does.
                        availableDriver.IsSelected = !_mainpageButtonsVM.IsManualSearch && availableDriver.IsComplete;
                        // Unavailable rows get every action switched off, including the retry the
                        // Status setter enables for this state, and they cannot be selected.
                        if (availableDriver.Status == DownloadDriverStatus.Unavailable)
                        {
                            availableDriver.IsSelectable = false;
                            availableDriver.IsToCancel = false;
                            availableDriver.IsToResume = false;
                            availableDriver.IsToTry = false;
                        }
                        DownloadDriverListVMs.Add(availableDriver);
                    }
                }
                // The folder opened by OpenDownloadFolder comes from the last driver the service
                // returned.
                DownloadDirectory = downloadDriverList.Last().ThreadedDownload.DownloadDirectory;
            }

            // Here a Queued row counts as downloading, whereas the per-item commands below look
            // only for Downloading.
            IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading || u.Status == DownloadDriverStatus.Queued);

            // True only when every row is Paused; with no rows, the getter still reports false
            // through HasDriver.
            IsAllPause = DownloadDriverListVMs.All(u => u.Status == DownloadDriverStatus.Paused);
            UpdateDriverDownloadingCount();
            DisableAllButtonsWhenDownloading();
        }

        /// <summary>
        /// Only turns the main page buttons off. GetAllDownloadStopedHandler turns them back on
        /// with SetStatus(true).
        /// </summary>
        private void DisableAllButtonsWhenDownloading()
        {
            if (DownloadDriverListVMs.Any(x => x.Status == DownloadDriverStatus.Downloading || x.Status == DownloadDriverStatus.Queued))
                _mainpageButtonsVM.SetStatus(false);
        }

        #region Support Funcs

        /// <summary>
        /// Unstarted is folded into Queued and Partial into Failed; any state not listed falls back
        /// to Queued.
        /// </summary>
        private DownloadDriverStatus ConvertDriverStatus(DownloadState status)
        {
            var driverDownloadStatus = DownloadDriverStatus.Queued;
            switch (status)
            {
                case DownloadState.Downloaded:
                    driverDownloadStatus = DownloadDriverStatus.Downloaded;
                    break;
                case DownloadState.Downloading:
                    driverDownloadStatus = DownloadDriverStatus.Downloading;
                    break;
                case DownloadState.Unstarted:
                case DownloadState.Queued:
                    driverDownloadStatus = DownloadDriverStatus.Queued;
                    break;
                case DownloadState.Paused:
                    driverDownloadStatus = DownloadDriverStatus.Paused;
                    break;
                case DownloadState.Cancelled:
                    driverDownloadStatus = DownloadDriverStatus.Cancelled;
                    break;
                case DownloadState.Failed:
                case DownloadState.Partial:
                    driverDownloadStatus = DownloadDriverStatus.Failed;
                    break;
                case DownloadState.Unavailable:
                    driverDownloadStatus = DownloadDriverStatus.Unavailable;
                    break;
                case DownloadState.Timeout:
                    driverDownloadStatus = DownloadDriverStatus.Timeout;
                    break;
            }
            return driverDownloadStatus;
        }

        /// <summary>
        /// Adds the progress, single-stop and all-stop handlers to the service's events. Each
        /// further call adds them again, so every event would then run each handler once more.
        /// </summary>
        public void BindItemDriverCommand()
        {
            _driversDownloadService.DriverDownloadServiceProgress += GetDriverDownloadProgressHandler;
            _driversDownloadService.DownloadServiceStopped += GetDownloadServiceStopHander;
            _driversDownloadService.AllDownloadServiceStopped += GetAllDownloadStopedHandler;
        }
        #endregion Support Funcs

        #region Commands
        /// <summary>
        /// Each per-item command is created on first read and cached. Its parameter is cast to
        /// string and treated as the row's DriverId, so the binding must pass that id.
        /// </summary>
        public ICommand PauseItemDriverCommand
        {
            get { return _pauseItemDriverCommand ?? (_pauseItemDriverCommand = new RelayCommand(param => PauseItem((string)param))); }
        }

        public ICommand ResumItemDriverCommand
        {
            get { return _resumItemDriverCommand ?? (_resumItemDriverCommand = new RelayCommand(param => ResumeItem((string)param))); }
        }

        public ICommand RetryItemDriverCommand
        {
            get { return _retryItemDriverCommand ?? (_retryItemDriverCommand = new RelayCommand(param => RetryItem((string)param))); }
        }

        public ICommand CancelItemDriverCommand
        {
            get { return _cancelItemDriverCommand ?? (_cancelItemDriverCommand = new RelayCommand(param => CancelItem((string)param))); }
        }

        public ICommand CancelAllCommand
        {
            get { return _cancelAllCommand ?? (_cancelAllCommand = new RelayCommand(param => CancelAll())); }
        }

        public ICommand PauseAllCommand
        {
            get { return _pauseAllCommand ?? (_pauseAllCommand = new RelayCommand(param => PauseAll())); }
        }

        public ICommand ResumeAllCommand
        {
            get { return _resumeAllCommand ?? (_resumeAllCommand = new RelayCommand(param => ResumeAll())); }
        }

        /// <summary>
        /// Can execute only while IsOkForInstall holds: at least one row, every row Downloaded,
        /// Cancelled, Unavailable or Timeout, and at least one row selected. A Queued, Downloading,
        /// Paused or Failed row disables it.
        /// </summary>
        public ICommand InstallSelectedCommand
        {
            get
            {
                return _installSelectedCommand ??
                       (_installSelectedCommand =
                        new RelayCommand(param => InstallSelected(), param => IsOkForInstall));
            }
        }

        /// <summary>
        /// Disabled while any row is Downloading or Paused; Queued rows do not block it.
        /// </summary>
        public ICommand BackToAvailableDriversCommand
        {
            get { return _backToAvailableDriversCommand ?? (_backToAvailableDriversCommand = new RelayCommand(param => BackToAvailableDrivers(), param => !DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading || u.Status == DownloadDriverStatus.Paused))); }
        }

        /// <summary>
        /// The Explorer argument is built from DownloadDirectory when the command runs, not when it
        /// is created, so a later Load's directory is used.
        /// </summary>
        public ICommand OpenDownloadFolder
        {
            get
            {
                if (_OpenDownloadFolder == null)
                {
                    _OpenDownloadFolder = new RelayCommand(param =>
                    {
                        var argument = $"/open, {DownloadDirectory}";
                        Process.Start(new ProcessStartInfo("Explorer.exe", argument));
                    });
                }
                return _OpenDownloadFolder;
            }
        }

        #endregion Commands

        #region Data Members
        public string DownloadDirectory { get; set; }

        public ObservableCollection<DownloadDriverDetails> DownloadDriverListVMs { get; set; }

        /// <summary>
        /// With no rows, IsAllPause, IsAnyDownloading and IsOkForInstall read false whatever flag
        /// is stored.
        /// </summary>
        private bool HasDriver => DownloadDriverListVMs.Count != 0;

        public bool IsAllPause
        {
            get { return HasDriver && _isAllPause; }
            set
            {
                
                _isAllPause = value;
                RaisePropertyChanged("IsAllPause");
            }
        }

        public bool IsAnyDownloading
        {
            get { return HasDriver && _isAnyDownloading; }
            set
            {
                _isAnyDownloading = value;
                RaisePropertyChanged("IsAnyDownloading");
            }
        }



        /// <summary>
        /// Reading recomputes from the rows rather than returning _isOkForInstall, so an assignment
        /// reaches bindings only through the PropertyChanged notification it raises.
        /// </summary>
        public bool IsOkForInstall
        {
            get
            {
                return HasDriver && (DownloadDriverListVMs.All(u => u.Status == DownloadDriverStatus.Downloaded || u.Status == DownloadDriverStatus.Cancelled || u.Status == DownloadDriverStatus.Unavailable || u.Status == DownloadDriverStatus.Timeout) && DownloadDriverListVMs.Any(u => u.IsSelected));
            }
            set
            {
                _isOkForInstall = value;
                RaisePropertyChanged("IsOkForInstall");
            }
        }

        #endregion Data Members

        #region Command Functions

        /// <summary>
        /// Rows already Downloaded are left alone. Others are cancelled in the service and then
        /// marked Cancelled, which offers retry. An unknown id changes no row but still recomputes
        /// the flags.
        /// </summary>
        private void CancelItem(string driverId)
        {
            var driver = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == driverId);
            if (driver != null)
            {
                if (driver.Status != DownloadDriverStatus.Downloaded)
                {
                    _driversDownloadService.CancelDriverDownload(driver.DriverId);
                    driver.Status = DownloadDriverStatus.Cancelled;
                }
            }
            IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading);
            IsAllPause = false;
        }

        /// <summary>
        /// Rows not yet Downloaded are paused in the service and marked Paused, which keeps the
        /// progress bar and offers resume.
        /// </summary>
        private void PauseItem(string driverId)
        {
            var driver = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == driverId);
            if (driver != null)
            {
                if (driver.Status != DownloadDriverStatus.Downloaded)
                {
                    _driversDownloadService.PauseDriverDownload(driver.DriverId);
                    driver.Status = DownloadDriverStatus.Paused;
                }
            }
            IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading);
            IsAllPause = false;
        }

        /// <summary>
        /// Only Paused rows resume. Status switches to Downloading before the service call because
        /// the progress handler skips rows still marked Paused.
        /// </summary>
        private void ResumeItem(string driverId)
        {
            var driver = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == driverId);
            if (driver != null)
            {
                if (driver.Status == DownloadDriverStatus.Paused)
                {
                    driver.Status = DownloadDriverStatus.Downloading;
                    _driversDownloadService.ResumeDownDownload(driver.DriverId);
                }
            }
            IsAnyDownloading = true;
            IsAllPause = false;
        }

        /// <summary>
        /// Retry is allowed from Cancelled, Failed, Unavailable or Timeout. The row goes to Queued,
        /// and DisableAllButtonsWhenDownloading then finds that Queued row and disables the main
        /// page buttons. IsAllPause ends up true only if no row is Downloading and at least one is
        /// Paused.
        /// </summary>
        private void RetryItem(string driverId)
        {
            var driver = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == driverId);
            if (driver != null)
            {
                if (driver.Status == DownloadDriverStatus.Cancelled || driver.Status == DownloadDriverStatus.Failed || driver.Status == DownloadDriverStatus.Unavailable || driver.Status == DownloadDriverStatus.Timeout)
                {
                    driver.Status = DownloadDriverStatus.Queued;
                    _driversDownloadService.RetryDriverDownload(driver.DriverId);
                    DisableAllButtonsWhenDownloading();
                }
            }
            IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading);
            IsAllPause =
                DownloadDriverListVMs.All(u => u.Status != DownloadDriverStatus.Downloading) &&
                DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Paused);
        }

        /// <summary>
        /// Makes one service call for all downloads and, unlike CancelItem, changes no row status
        /// or summary flag itself.
        /// </summary>
        private void CancelAll()
        {
            _driversDownloadService.CancelDriverDownload("");
        }

        /// <summary>
        /// Summary flags are set before the loop. Each Paused row is marked Downloading before its
        /// own service call, in the same order as ResumeItem.
        /// </summary>
        private void ResumeAll()
        {
            IsAnyDownloading = true;
            IsAllPause = false;
            foreach (var driver in DownloadDriverListVMs)
            {
                if (driver.Status == DownloadDriverStatus.Paused)
                {
                    driver.Status = DownloadDriverStatus.Downloading;
                    _driversDownloadService.ResumeDownDownload(driver.DriverId);
                }
            }
        }

        /// <summary>
        /// Makes one service pause call for everything, then marks Downloading rows Paused; Queued
        /// rows keep their status. Holding _locker means a concurrent progress event either
        /// finishes first or afterwards finds the row Paused and skips it.
        /// </summary>
        private void PauseAll()
        {
            lock (_locker)
            {
                IsAnyDownloading = false;
                IsAllPause = true;
                _driversDownloadService.PauseDriverDownload("");
                foreach (var driver in DownloadDriverListVMs)
                {
                    if (driver.Status == DownloadDriverStatus.Downloading)
                    {
                        driver.Status = DownloadDriverStatus.Paused;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the DriverIds of selected rows in list order and hands them to the service only
        /// when there is at least one. It always enables installs on the main page and invokes the
        /// callback.
        /// </summary>
        private void InstallSelected()
        {
            var driversToInstall = new List<string>();
            foreach (var driver in DownloadDriverListVMs)
            {
                if (driver.IsSelected)
                {
                    driversToInstall.Add(driver.DriverId);
                }
            }
            if (0 < driversToInstall.Count)
            {
                _driversDownloadService.SetDriversToInstall(driversToInstall);
            }
            _mainpageButtonsVM.AllowInstalls = true;
            _showInstalls.Invoke();
        }

        /// <summary>
        /// Stops progress polling before switching screens through the routed command, passing no
        /// parameter and no explicit target.
        /// </summary>
        private void BackToAvailableDrivers()
        {
            _driversDownloadService.StopDownloadProgressPoll();
            Command.ShowAvailableDrivers.Execute(null, null);
        }

        #endregion Command Functions

        #region Event Handlers

        /// <summary>
        /// Counterpart of DisableAllButtonsWhenDownloading: it re-enables the main page buttons,
        /// clears both summary flags and refreshes the count.
        /// </summary>
        private void GetAllDownloadStopedHandler(object sender)
        {
            _mainpageButtonsVM.SetStatus(true);
            IsAnyDownloading = false;
            IsAllPause = false;
            UpdateDriverDownloadingCount();
        }


        /// <summary>
        /// The row is found under the lock, and its status is then set from the stop reason.
        /// Cancelled or Failed rows drop to 0 progress, while other final states keep their last
        /// value. The summary flags are then recomputed under the lock.
        /// </summary>
        private void GetDownloadServiceStopHander(object sender, DownloadStoppedEventArgs e)
        {
            DownloadDriverDetails driver;
            lock (_DownloadDriverLock)
            {
                driver = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == e.DriverId);
            }
            if (driver != null)
            {
                driver.Status = ConvertDownloadDriverStatus(e);
                if (driver.Status == DownloadDriverStatus.Cancelled || driver.Status == DownloadDriverStatus.Failed)
                {
                    driver.Progress = 0;
                }
            }
            lock (_DownloadDriverLock)
            {
                IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading);
                IsAllPause = DownloadDriverListVMs.All(u => u.Status != DownloadDriverStatus.Downloading) &&
                             DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Paused);
                IsOkForInstall = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloaded && u.IsSelected);
                if (IsOkForInstall)
                {
                    // the requery must be run on the main thread
                    Dispatcher dispatcher = null;
                    if (Application.Current != null)
                    {
                        dispatcher = Application.Current.Dispatcher;
                    }
                    // The requery is queued only when the handler runs off the UI thread. On the
                    // UI thread, or when no Application exists, nothing is queued here.
                    if (dispatcher != null && !dispatcher.CheckAccess())
                    {
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(CommandManager.InvalidateRequerySuggested));
                    }
                }
                UpdateDriverDownloadingCount();
            }
        }

        /// <summary>
        /// Complete, Canceled, Timeout and Unavailable map to matching row states; any other stop
        /// reason becomes Failed.
        /// </summary>
        private static DownloadDriverStatus ConvertDownloadDriverStatus(DownloadStoppedEventArgs e)
        {
            var driverStats = DownloadDriverStatus.Failed;
            switch (e.StoppedState)
            {
                case DownloadStoppedState.Complete:
                    driverStats = DownloadDriverStatus.Downloaded;
                    break;
                case DownloadStoppedState.Canceled:
                    driverStats = DownloadDriverStatus.Cancelled;
                    break;
                case DownloadStoppedState.Timeout:
                    driverStats = DownloadDriverStatus.Timeout;
                    break;
                case DownloadStoppedState.Unavailable:
                    driverStats = DownloadDriverStatus.Unavailable;
                    break;
            }
            return driverStats;
        }

        /// <summary>
        /// Unknown ids and Paused rows are ignored, so a progress event arriving after a pause
        /// cannot resume the row's display. Any other matching row is marked Downloading and its
        /// percentage and size text are refreshed.
        /// </summary>
        private void GetDriverDownloadProgressHandler(object sender, DSACore.DataReceivedEventArgs e)
        {
            DownloadDriverDetails driver;
            lock (_DownloadDriverLock)
            {
                driver = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == e.DriverId);
            }

            lock (_locker)
            {
                if (driver != null && driver.Status != DownloadDriverStatus.Paused)
                {
                    driver.Status = DownloadDriverStatus.Downloading;

                    // Multiplying before dividing keeps integer division from truncating to 0; for
                    // example, 512 of 2048 bytes gives 51200 / 2048 = 25.
                    var bytesRecv = e.BytesReceived * 100 / e.TotalSize;
                    driver.Progress = (int)bytesRecv;
                    // The localized format pattern is resolved on every event and filled with the
                    // received size rounded to 2 places and the total size rounded to 1.
                    var key = new WPFLocalizeExtension.Extensions.LocExtension("BelviTec:Resources:DownloadList_Progress");
                    string progressFormat;
                    key.ResolveLocalizedValue(out progressFormat);
                    driver.ProgressString = string.Format(progressFormat, e.BytesReceived.ToFormattedSize(2), e.TotalSize.ToFormattedSize(1));
                    IsAnyDownloading = true;
                    IsAllPause = false;
                }
                // Refreshed even when the event matched no row or a paused row.
                UpdateDriverDownloadingCount();
            }
        }

        /// <summary>
        /// Paused rows are not counted; for example, 2 Downloading and 3 Queued rows give a count
        /// of 5.
        /// </summary>
        private void UpdateDriverDownloadingCount()
        {
            _mainpageButtonsVM.DownloadCount = 
                DownloadDriverListVMs.Count(
                    u => u.Status == DownloadDriverStatus.Downloading) +
                    DownloadDriverListVMs.Count(u => u.Status == DownloadDriverStatus.Queued);
        }
        
        /// <summary>
        /// Matches Load's IsSelectable: installing is offered only outside a manual search.
        /// </summary>
        public bool DoesInstallButtonShow => !_mainpageButtonsVM.IsManualSearch; 
        #endregion Event Handlers
    }

    /// <summary>
    /// Picks the largest unit, from TB down to MB, whose rounded value exceeds 1 and appends that
    /// unit's localized suffix; anything smaller is shown in KB.
    /// </summary>
    public static class Ext
    {
        private const long OneKb = 1024;
        private const long OneMb = OneKb * 1024;
        private const long OneGb = OneMb * 1024;
        private const long OneTb = OneGb * 1024;

        /// <summary>
        /// Widens to long and uses the same formatting.
        /// </summary>
        public static string ToFormattedSize(this int value, int decimalPlaces = 0)
        {
            return ToFormattedSize((long)value, decimalPlaces);
        }

        /// <summary>
        /// decimalPlaces only rounds the values before the threshold checks; the output always has
        /// one decimal from the 0.0 format. For example, 1,048,576 bytes gives exactly 1 MB, which
        /// is not greater than 1, so the result is 1024.0 KB. 1,572,864 bytes prints 1.5 MB with 2
        /// places, but with the default 0 places 1.5 rounds to 2 and prints 2.0 MB.
        /// </summary>
        public static string ToFormattedSize(this long value, int decimalPlaces = 0)
        {
            var asTb = Math.Round((double)value / OneTb, decimalPlaces);
            var asGb = Math.Round((double)value / OneGb, decimalPlaces);
            var asMb = Math.Round((double)value / OneMb, decimalPlaces);
            var asKb = Math.Round((double)value / OneKb, decimalPlaces);
            if (asTb > 1)
            {
                return string.Format("{0:0.0}" + GetTranslatedString("BelviTec:Resources:DownloadList_TB"), asTb);
            }
            if (asGb > 1)
            {
                return string.Format("{0:0.0}" + GetTranslatedString("BelviTec:Resources:DownloadList_GB"), asGb);
            }
            if (asMb > 1)
            {
                return string.Format("{0:0.0}" + GetTranslatedString("BelviTec:Resources:DownloadList_MB"), asMb);
            }
            return string.Format("{0:0.0}" + GetTranslatedString("BelviTec:Resources:DownloadList_KB"), asKb);
        }

        /// <summary>
        /// Resolves the resource key through LocExtension; the empty start value is replaced by
        /// whatever the extension resolves.
        /// </summary>
        private static string GetTranslatedString(string resourceString)
        {
            var localizedText = "";
            var key = new WPFLocalizeExtension.Extensions.LocExtension(resourceString);
            key.ResolveLocalizedValue(out localizedText);

            return localizedText;
        }
    }
}
