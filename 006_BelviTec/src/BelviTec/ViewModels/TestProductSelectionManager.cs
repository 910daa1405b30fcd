/*
 * View-model types for the available-drivers screen: a row type per driver and a header type
 * holding the product, operating system and download directory. The header groups a list of
 * DriverResult by title, attaching to each driver a one-entry file list whose tooltip names the
 * operating systems from OSList that the file supports. Its directory command asks
 * directorySelector for a new folder and keeps the old one if none is picked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelviTec.repository;
using DSACore;
using DSACore.Models;

namespace BelviTec.ViewModels
{
    /// <summary>
    /// Only IsChecked and IsEnabled raise change notifications; the other properties are plain, so
    /// a bound view will not see later changes to them.
    /// </summary>
    public class AvailableDriverInfoVM : NotifyPropertyChangedBase
    {
        private Boolean _isChecked;
        private Boolean _isEnabled;

        public Boolean IsChecked
        {
            get => _isChecked;
            set { _isChecked = value; RaisePropertyChanged(nameof(IsChecked)); }
        }
        public Boolean IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; RaisePropertyChanged(nameof(IsEnabled)); }
        }

        public int DriverId { get; set; }
        public string FileURL { get; set; }
        public string Title { get; set; }
        public string InstalledVersion { get; set; }
        public string InstalledVersionToolTip { get; set; }
        public bool IsInstalledVersionToolTipVisible { get; set; }
        public string LatestVersion { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string TranslatedType { get; set; }
        public bool IsDownloadable { get; set; }
        public bool Is4ID { get; set; }
        public string OEMUri { get; set; }
        public string OEMUriText { get; set; }
        public List<AvailableFileInfoVM> FileList { get; set; }
        public string FileName { get; set; }
        public long ExpectedFileSize { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string Hash { get; set; }
    }

    public class AvailableDriversHeaderVM : NotifyPropertyChangedBase
    {
        private string _downloadDirectory;
        /// <summary>
        /// Must be set before ChangeDownloadDirectoryCommand executes, since the command calls it
        /// directly.
        /// </summary>
        public IDirectorySelector directorySelector;
        private RelayCommand _changeDownloadDirectoryCommand;

        public string ImageSource { get; set; }
        public bool IsOEMLinkVisible { get; set; }
        public string OperatingSystem { get; set; }
        public string ProductName { get; set; }
        public string ProductLine { get; set; }
        public bool ShowOptions { get; set; }
        public string DownloadDirectory
        {
            get { return _downloadDirectory; }
            set { _downloadDirectory = value; RaisePropertyChanged(nameof(DownloadDirectory)); }
        }

        /// <summary>
        /// Maps operating-system ids to their entries; GetFileObj reads it, so it must be assigned
        /// before GroupDrivers sees a driver with a file name.
        /// </summary>
        public Dictionary<int, DownloadCenterOperatingSystem> OSList { get; set; }

        public System.Windows.Input.ICommand ChangeDownloadDirectoryCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_changeDownloadDirectoryCommand == null)
                {
                    _changeDownloadDirectoryCommand = new RelayCommand(param =>
                    {
                        // The current directory is passed as the starting point; a blank or
                        // whitespace answer leaves DownloadDirectory unchanged.
                        var newDirectory = directorySelector.GetDirectory(DownloadDirectory);
                        if (!string.IsNullOrWhiteSpace(newDirectory)) DownloadDirectory = newDirectory;
                    });
                }
                return _changeDownloadDirectoryCommand;
            }
        }

        public int OperatingSystemId { get; set; }
        public int ProductNameId { get; set; }
        public int ProductLineId { get; set; }

        /// <summary>
        /// Keys by Title, so for duplicate titles the later driver replaces the earlier one: two
        /// drivers both titled X give one entry, the second. Each input driver is changed in place,
        /// its FileList replaced by a new list with a single entry; an empty list gives an empty
        /// dictionary.
        /// </summary>
        public IDictionary<string, DriverResult> GroupDrivers(List<DriverResult> driverList)
        {
            IDictionary<string, DriverResult> groupedDrivers = new Dictionary<string, DriverResult>();
            foreach (DriverResult driver in driverList)
            {
                driver.FileList = new List<AvailableFileInfoVM>();
                AvailableFileInfoVM fileObj = GetFileObj(driver);
                driver.FileList.Add(fileObj);
                groupedDrivers[driver.Title] = driver;
            }

            return groupedDrivers;
        }

        private AvailableFileInfoVM GetFileObj(DriverResult driver)
        {
            AvailableFileInfoVM file = new AvailableFileInfoVM();
            // A driver without a file name gets an empty file entry with no URL, selection or
            // tooltip.
            if (driver.FileName != null)
            {
                file.FileName = driver.FileName;
                file.FileURL = driver.FileUrl;
                file.IsChecked = driver.IsSelectedForDownload;
                file.SupportedOSID = driver.SupportedOsId;
                var toolTip = new System.Text.StringBuilder();
                // Ids missing from OSList are skipped; for ids {1, 5} with only 1 known, the
                // tooltip holds one line with the name of OS 1.
                foreach (int osId in file.SupportedOSID)
                {
                    if (OSList.ContainsKey(osId))
                        toolTip.AppendLine(OSList[osId].Name);
                }
                file.ToolTip = toolTip.ToString();
            }
                

            return file;
        }
    }
}
