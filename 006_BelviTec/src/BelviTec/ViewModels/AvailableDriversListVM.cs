/*
 * Builds the list of current drivers offered for download, with one row view model per grouped
 * driver, and exposes commands to select, clear and download the checked files. The constructor
 * turns each grouping from the header view model into an AvailableDriverInfoVM. Where the
 * installed version is unknown it shows localised text and a tooltip instead, and it logs every
 * row once all are added. Selection lives on the per-file IsChecked flags inside each row's
 * FileList, and both the download filter and its can-execute check read those flags. Downloads go
 * to the shared header view model's DownloadDirectory, so a directory change must reach that
 * header to take effect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DSACore.Models;
using BelviTec.repository;

namespace BelviTec.ViewModels
{
    public class AvailableDriversListVM
    {
        private readonly IAvailableDriversService _availableDriversService;
        private readonly IDriverDownloadInstallService _downloadInstallService;
        /// <summary>
        /// Shared header view model, which supplies the grouping of drivers and the download
        /// directory read when the download command runs.
        /// </summary>
        private readonly AvailableDriversHeaderVM _availableDriversHeaderVM;
        private readonly MainpageButtonsVM _mainpageButtonsVM;
        /// <summary>
        /// Passed unchanged to the download service with each download request.
        /// </summary>
        private readonly IntelMotherboard _motherboard;

        private RelayCommand _downloadSelectedCommand;
        private RelayCommand _selectAllCommand;
        private RelayCommand _clearAllCommand;

        public AvailableDriversListVM(List<DriverResult> newDrivers, IAvailableDriversService availableDriverService,
            IDriverDownloadInstallService downloadInstallService, AvailableDriversHeaderVM availableDriversHeaderVM,
            MainpageButtonsVM mainpageButtonsVM, IntelMotherboard motherboard)
        {
            _availableDriversService = availableDriverService;
            _downloadInstallService = downloadInstallService;
            _availableDriversHeaderVM = availableDriversHeaderVM;
            _mainpageButtonsVM = mainpageButtonsVM;
            _motherboard = motherboard;
            AvailableDriverInfoVMs = new ObservableCollection<AvailableDriverInfoVM>();
            // Subscribed before the loop below adds rows, so every added row gets its
            // PropertyChanged handler through DownloadDriversCollectionChanged.
            AvailableDriverInfoVMs.CollectionChanged += DownloadDriversCollectionChanged;
            foreach (var grouping in _availableDriversHeaderVM.GroupDrivers(newDrivers))
            {
                var installedVersion = grouping.Value.InstalledVersion;
                var toolTip = "";
                var visible = false;
                // The comparison ignores case, so "unknown" or "Unknown" also matches UNKNOWN;
                // such rows get localised text and a visible tooltip in place of the raw value.
                if (installedVersion.Equals(Common.Unknown, StringComparison.OrdinalIgnoreCase))
                {
                    installedVersion =
                        Common.GetLocalisedValue(
                            "BelviTec:Resources:InstallList_Status_Unknown");
                    toolTip =
                        Common.GetLocalisedValue(
                            "BelviTec:Resources:InstallList_Status_Unknown_ToolTip");
                    visible = true;
                }

                // Most fields are copied straight from the grouped driver; only the type is
                // translated and the installed version may have been replaced above.
                AvailableDriverInfoVM latestDriverInfoVM = new AvailableDriverInfoVM
                {
                    Description = grouping.Value.Description,
                    Type = grouping.Value.Type,
                    TranslatedType = Common.GetTranslatedType(grouping.Value.Type),
                    InstalledVersion = installedVersion,
                    InstalledVersionToolTip = toolTip,
                    IsInstalledVersionToolTipVisible = visible,
                    LatestVersion = grouping.Value.LatestVersion,
                    Title = grouping.Value.Title,
                    FileURL = grouping.Value.FileUrl,
                    Is4ID = grouping.Value.Is4Id,
                    FileList = grouping.Value.FileList,
                    IsDownloadable = grouping.Value.IsDownloadable,
                    IsEnabled = grouping.Value.IsEnabled,
                    IsChecked = grouping.Value.IsChecked,
                    FileName = grouping.Value.FileName,
                    ExpectedFileSize = grouping.Value.ExpectedFileSize,
                    ReleaseDate = grouping.Value.ReleaseDate,
                    Hash = grouping.Value.Hash
                };
                AvailableDriverInfoVMs.Add(latestDriverInfoVM);
            }

            // Runs after every row is added, so each row is logged once.
            SetDriverDisplayOptions();
        }

        /// <summary>
        /// Keeps PropertyChanged subscriptions matched to collection membership: added rows get the
        /// handler and removed rows lose it. A Reset notification, as raised by
        /// ObservableCollection.Clear, carries no OldItems, so it detaches nothing.
        /// </summary>
        private void DownloadDriversCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (AvailableDriverInfoVM vm in e.NewItems)
                {
                    vm.PropertyChanged += AvailableDriverInfoVMPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (AvailableDriverInfoVM vm in e.OldItems)
                {
                    vm.PropertyChanged -= AvailableDriverInfoVMPropertyChanged;
                }
            }
        }

        private void AvailableDriverInfoVMPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                var _ = (AvailableDriverInfoVM)sender;
            }
        }

        /// <summary>
        /// Public, so it can be called again to re-log the current rows; it only traces and changes
        /// no row state.
        /// </summary>
        public void SetDriverDisplayOptions()
        {
            foreach (var latestDriverInfoVM in AvailableDriverInfoVMs)
            {
                LogDriver(latestDriverInfoVM);
            }
        }

        public ICommand DownloadSelectedCommand
        {
            get
            {
                // Created on first read and then reused, so bindings always see the same command
                // instance.
                if (_downloadSelectedCommand == null)
                {
                    _downloadSelectedCommand = new RelayCommand(param =>
                    {
                        // A row is picked when at least one of its files is checked, and the whole
                        // row is passed on, not just its checked files.
                        List<AvailableDriverInfoVM> driversToDownload = (from availableDriver in AvailableDriverInfoVMs where availableDriver.FileList.Any(f => f.IsChecked) select availableDriver).ToList();
                        _downloadInstallService.StartDownloadProgressPoll();
                        _availableDriversService.DownloadSelectedDrivers(driversToDownload, _motherboard, _availableDriversHeaderVM.DownloadDirectory);
                        // After the request is issued, switches the view to downloads through a
                        // routed command with no parameter and no target.
                        Command.ShowDownloads.Execute(null, null);
                    },
                    param =>
                    {
                        // Mirrors the filter above. The command is disabled when no file in any
                        // row is checked; three rows with every file unchecked give false.
                        return (AvailableDriverInfoVMs.Any(availableDriver => availableDriver.FileList.Any(fl => fl.IsChecked)));
                    });
                }

                return _downloadSelectedCommand;
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    _selectAllCommand = new RelayCommand(param =>
                    {
                        foreach (var vm in AvailableDriverInfoVMs)
                        {
                            // Rows that are not downloadable are skipped, so their files keep
                            // whatever checked state they had.
                            if (vm.IsDownloadable)
                            {
                                foreach (AvailableFileInfoVM fileVM in vm.FileList)
                                {
                                    fileVM.IsChecked = true;
                                }
                            }
                        }
                    });
                }
                return _selectAllCommand;
            }
        }

        public ICommand ClearAllCommand
        {
            get
            {
                if (_clearAllCommand == null)
                {
                    _clearAllCommand = new RelayCommand(param =>
                    {
                        // Unlike select all, this unchecks files in every row, downloadable or
                        // not.
                        foreach (AvailableDriverInfoVM vm in AvailableDriverInfoVMs)
                        {
                            foreach (AvailableFileInfoVM fileVM in vm.FileList)
                            {
                                fileVM.IsChecked = false;
                            }
                        }
                    });
                }
                return _clearAllCommand;
            }
        }

        public ObservableCollection<AvailableDriverInfoVM> AvailableDriverInfoVMs { get; set; }
        /// <summary>
        /// True for a normal search and false when the main page is in manual search mode.
        /// </summary>
        public bool DoesVersionShown => !_mainpageButtonsVM.IsManualSearch;

        /// <summary>
        /// Writes one trace line per row with its versions and flags, opening and disposing a new
        /// client for each call.
        /// </summary>
        private void LogDriver(AvailableDriverInfoVM latestDriverInfoVM)
        {
            using (DsaClient client = new DsaClient())
            {
                client.TraceInformation(
                    $"Latest drivers: Displaying {latestDriverInfoVM.Title}. InstalledVersion: {latestDriverInfoVM.InstalledVersion}, LatestVersion: {latestDriverInfoVM.LatestVersion}, Is4Id: {latestDriverInfoVM.Is4ID}, " +
                    $"IsEnabled: {latestDriverInfoVM.IsEnabled}, IsDownloadable: {latestDriverInfoVM.IsDownloadable}, IsChecked: {latestDriverInfoVM.IsChecked}");
            };
        }
    }
}
