using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DSACore;
using DSACore.Models;
using BelviTec.Installation;
using BelviTec.repository;

namespace BelviTec.ViewModels
{
    /// <summary>
    /// Represents the install driver list VM.
    /// </summary>
    public class InstallDriverListVM : NotifyPropertyChangedBase
    {
        private readonly IDriverDownloadInstallService _driversDownloadService;
        private readonly MainpageButtonsVM _manMainpageButtonsVm;
        private readonly SearchResult _results;
        private bool _rebootRequired;
        private RelayCommand _installSelectedCommand;
        private RelayCommand _rebootMachineCommand;
        private RelayCommand _cancelItemInstallCommand;
        private bool _allowInstall;
        private bool _installRunning;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallDriverListVM"/> class.
        /// </summary>
        /// <param name="driversDownloadService">The install download service.</param>
        /// <param name="manMainpageButtonsVm">The man mainpage buttons vm.</param>
        /// <param name="results">The results.</param>
        public InstallDriverListVM(IDriverDownloadInstallService driversDownloadService, MainpageButtonsVM manMainpageButtonsVm, SearchResult results)
        {
            _driversDownloadService = driversDownloadService;
            _manMainpageButtonsVm = manMainpageButtonsVm;
            _results = results;
            InstallDriverListVMs = new ObservableCollection<InstallDriverDetails>();
            // This handler must be attached before AddInstallQueueDrivers, so items added there
            // get their PropertyChanged handler.
            InstallDriverListVMs.CollectionChanged += DownloadDriversCollectionChanged;
            // The service events are subscribed before InstallDrivers is called, so no start or
            // completion of this run is missed.
            driversDownloadService.InstallStartedEvent += DriversDownloadServiceInstallStartedEvent;
            driversDownloadService.InstallCompletedEvent += DriversDownloadServiceInstallCompletedEvent;
            AllowInstall = true;
            AddInstallQueueDrivers();
            InstallDrivers();
        }

        /// <summary>
        /// Downloads the drivers collection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void DownloadDriversCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (InstallDriverDetails item in e.NewItems)
                {
                    // Item handlers are attached on add and detached on remove, so removed items
                    // do not keep calling back into this list.
                    item.PropertyChanged += InstallDriverDetailsVMPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (InstallDriverDetails item in e.OldItems)
                {
                    item.PropertyChanged -= InstallDriverDetailsVMPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Installs the driver details VM property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void InstallDriverDetailsVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstallFlag")
            {
                InstallDriverDetails driverVm = (InstallDriverDetails)sender;
            }
        }

        /// <summary>
        /// Disables all buttons when downloading.
        /// </summary>
        private void DisableAllButtonsWhenDownloading()
        {
            if (InstallDriverListVMs.Any(x => x.Status == InstallDriverStatus.Installing || x.Status == InstallDriverStatus.Queued))
            {
                _manMainpageButtonsVm.SetStatus(false);
            }
        }

        /// <summary>
        /// Drivers the download service install completed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="InstallCompletedEventArgs"/> instance containing the event data.</param>
        private void DriversDownloadServiceInstallCompletedEvent(object sender, InstallCompletedEventArgs e)
        {
            // Drivers are matched by DriverId, which must be unique in the list because
            // SingleOrDefault throws on duplicates. Events for unknown ids are ignored.
            InstallDriverDetails driverVm = InstallDriverListVMs.SingleOrDefault(x => x.DriverId == e.DriverId);
            if (driverVm != null)
            {
                switch (e.InstallState)
                {
                    case InstallationStatus.Success:
                        driverVm.Status = InstallDriverStatus.Installed;
                        break;
                    case InstallationStatus.Failed:
                        driverVm.Status = InstallDriverStatus.Failed;
                        break;
                    case InstallationStatus.MissingPrerequisite:
                        driverVm.Status = InstallDriverStatus.MissingPrerequisite;
                        break;
                    case InstallationStatus.AwaitingReboot:
                        driverVm.Status = InstallDriverStatus.AwaitingReboot;
                        break;
                    case InstallationStatus.Canceled:
                        driverVm.Status = InstallDriverStatus.Canceled;
                        // A canceled driver can't be canceled again. Other outcomes leave
                        // CanCancel as the start handler set it.
                        driverVm.CanCancel = false;
                        break;
                    // Unknown states leave the status as it is, but the button check and count
                    // below still run.
                    default:
                        break;
                }
            }
            // The main buttons come back only when no driver is Installing or Queued. An empty
            // list also counts as done.
            if (InstallDriverListVMs.All(x => (x.Status != InstallDriverStatus.Installing && x.Status != InstallDriverStatus.Queued)))
            {
                _manMainpageButtonsVm.SetStatus(true);
            }

            UpdateDriverInstallingCount();
        }

        /// <summary>
        /// Drivers the download service install started event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="InstallStartedEventArgs"/> instance containing the event data.</param>
        private void DriversDownloadServiceInstallStartedEvent(object sender, InstallStartedEventArgs e)
        {
            InstallDriverDetails driverVm = InstallDriverListVMs.SingleOrDefault(x => x.DriverId == e.DriverId);

            if (driverVm != null)
            {
                // Once a driver starts installing it can no longer be canceled, so cancel applies
                // only to queued drivers.
                driverVm.Status = InstallDriverStatus.Installing;
                driverVm.CanCancel = false;
                UpdateDriverInstallingCount();
            }
        }

        /// <summary>
        /// Adds the install queue drivers.
        /// </summary>
        public void AddInstallQueueDrivers()
        {
            // Restores the queued drivers for this motherboard, download records and OS, and
            // appends them to the list without clearing it first.
            var result = _driversDownloadService.LoadInstallQueueDrivers(_results.Motherboard.Id, _results.DownloadRecords, _results.CurrentProduct.OperatingSystem.Id);
            foreach (var driver in result)
            {
                // ReleaseDate must have a value, otherwise reading .Value throws. DriverId is the
                // file URL, which the service events and the cancel command use to identify a
                // driver.
                var driverVm = new InstallDriverDetails
                {
                    Date = driver.DownloadCenterRecord.ReleaseDate.Value,
                    Description = driver.DownloadCenterRecord.Details,
                    Version = driver.DisplayVersion,
                    Status = driver.InstallationInfo.InstallationState == InstallationState.AwaitingReboot ? InstallDriverStatus.AwaitingReboot : driver.InstallationInfo.IsInstalled ? InstallDriverStatus.Installed : InstallDriverStatus.Queued,
                    DriverId = driver.File.Url,
                    IsCheckboxEnabled = true,
                    InstallFlag = driver.InstallationInfo.InstallationState != InstallationState.AwaitingReboot && !driver.InstallationInfo.IsInstalled,
                    CanCancel = true
                };
                InstallDriverListVMs.Add(driverVm);
            }
            // Install is only allowed when the list has at least one driver.
            AllowInstall = InstallDriverListVMs.Count > 0;
            InstallRunning = false;
        }

        /// <summary>
        /// Installs the drivers.
        /// </summary>
        public void InstallDrivers()
        {
            AllowInstall = false;
            // The selection is snapshotted, so ticking boxes during a run does not change which
            // drivers this run installs.
            var driversToInstall = InstallDriverListVMs.Where(x => x.InstallFlag).ToList();
            foreach (InstallDriverDetails driver in driversToInstall)
            {
                // Every flagged driver is marked Queued before the buttons are disabled and the
                // count is updated, so both already reflect this run.
                driver.Status = InstallDriverStatus.Queued;
            }
            var driverIds = driversToInstall.Select(x => x.DriverId);

            DisableAllButtonsWhenDownloading();
            UpdateDriverInstallingCount();
            Task.Factory.StartNew(() =>
                {
                    AllowInstall = false;
                    InstallRunning = true;
                    _driversDownloadService.InstallDrivers(driverIds.ToList());
                }).ContinueWith(
                    x =>
                    {
                        AllowInstall = true;
                        InstallRunning = false;
                        // Installed drivers are unticked, so a later Install skips them; failed or
                        // canceled ones stay ticked for a retry.
                        foreach (var driver in InstallDriverListVMs.Where(driver => driver.Status == InstallDriverStatus.Installed))
                        {
                            driver.InstallFlag = false;
                        }

                        // Recomputed from the whole list, so a driver that was already awaiting
                        // reboot when loaded also turns this on.
                        RebootRequired = InstallDriverListVMs.Any(driver => driver.Status == InstallDriverStatus.AwaitingReboot);
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Gets/Sets a flag indicating whether a reboot is required to complete the installation.
        /// </summary>
        public bool RebootRequired
        {
            get
            {
                return _rebootRequired;
            }
            set
            {
                _rebootRequired = value;
                RaisePropertyChanged("RebootRequired");
            }
        }

        /// <summary>
        /// Reboots the machine.
        /// </summary>
        private void RebootMachine()
        {
            // Restarts immediately with a zero-second delay; there is no prompt.
            System.Diagnostics.Process.Start("shutdown.exe", "-r -t 0");
        }

        /// <summary>
        /// Gets the install selected command.
        /// </summary>
        /// <value>The install selected command.</value>
        public ICommand InstallSelectedCommand
        {
            get
            {
                if (_installSelectedCommand == null)
                {
                    // CanExecute is always true, so this command does not check AllowInstall or
                    // InstallRunning itself.
                    _installSelectedCommand = new RelayCommand(
                        param => InstallDrivers(),
                        param => true);
                }
                return _installSelectedCommand;
            }
        }

        /// <summary>
        /// Gets the reboot machine command.
        /// </summary>
        /// <value>The reboot machine command.</value>
        public ICommand RebootMachineCommand
        {
            get
            {
                if (_rebootMachineCommand == null)
                {
                    _rebootMachineCommand = new RelayCommand(
                        param => RebootMachine());
                }
                return _rebootMachineCommand;
            }
        }

        /// <summary>
        /// Gets the cancel item install command.
        /// </summary>
        /// <value>The cancel item install command.</value>
        public ICommand CancelItemInstallCommand => _cancelItemInstallCommand ?? (_cancelItemInstallCommand = new RelayCommand(param => _driversDownloadService.CancelDriverInstall((string)param)));

        /// <summary>
        /// Gets/sets a flag indicating whether install is allowed to run.
        /// </summary>
        public bool AllowInstall
        {
            get
            {
                return _allowInstall;
            }
            set
            {
                _allowInstall = value;
                RaisePropertyChanged("AllowInstall");
            }
        }

        /// <summary>
        /// Gets/sets a flag indicating whether install is actively running.
        /// </summary>
        public bool InstallRunning
        {
            get
            {
                return _installRunning;
            }
            set
            {
                _installRunning = value;
                RaisePropertyChanged("InstallRunning");
            }
        }

        /// <summary>
        /// Gets or sets the entire download list.
        /// </summary>
        /// <value>
        /// The entire download list.
        /// </value>
        public ObservableCollection<InstallDriverDetails> InstallDriverListVMs { get; set; }

        /// <summary>
        /// Update the number of drivers that are in the install/queue states
        /// </summary>
        private void UpdateDriverInstallingCount()
        {
            _manMainpageButtonsVm.InstallCount = InstallDriverListVMs.Count(u => u.Status == InstallDriverStatus.Installing);
            _manMainpageButtonsVm.InstallCount += InstallDriverListVMs.Count(u => u.Status == InstallDriverStatus.Queued);
            using(var client = new DsaClient())
            {
                client.SetBoolSetting("InstallsPending", _manMainpageButtonsVm.InstallCount > 0);
            }            
        }
    }
}
