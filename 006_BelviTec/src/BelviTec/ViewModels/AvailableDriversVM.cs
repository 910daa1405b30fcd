/*
 * Top-level view model for the available-drivers page. It builds the header from the search
 * result, hands only the current drivers to an AvailableDriversListVM, and forwards that list's
 * commands to the view. The download directory is kept in three places: this view model, the
 * header view model and a stored setting. The change-directory command updates all three together.
 * Select-all and clear-all depend on the selected tab index, and changing that index raises
 * notifications so bindings fetch the commands again.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using BelviTec.repository;

namespace BelviTec.ViewModels
{
    public class AvailableDriversVM : INotifyPropertyChanged
    {
        private string _downloadDirectory;
        /// <summary>
        /// Used by the change-directory command; assigned at the end of the constructor.
        /// </summary>
        public IDirectorySelector DirectorySelector;

        #region Properties
        public string DownloadDirectory
        {
            get { return _downloadDirectory; }
            set
            {
                _downloadDirectory = value;
                // Notifies under a literal name, which must stay equal to the property name for
                // bindings to refresh.
                RaisePropertyChanged("DownloadDirectory");
            }
        }

        public AvailableDriversHeaderVM AvailableDriversHeaderVM { get; set; }

        public AvailableDriversListVM LatestDrivers { get; set; }


        #endregion

        #region Commands

        private RelayCommand _changeDownloadDirectoryCommand;


        public ICommand ChangeDownloadDirectoryCommand
        {
            get
            {
                return _changeDownloadDirectoryCommand ?? (_changeDownloadDirectoryCommand = new RelayCommand(param =>
                {
                    // Opens the selector starting at the current directory.
                    var selectedDownloadDirectory = DirectorySelector.GetDirectory(DownloadDirectory);
                    // A null or blank result leaves every copy of the directory unchanged.
                    if (!string.IsNullOrWhiteSpace(selectedDownloadDirectory))
                    {
                        DownloadDirectory = selectedDownloadDirectory;
                        // The list view model's download command reads the directory from the
                        // header, so the header is updated here as well as the local copy.
                        AvailableDriversHeaderVM.DownloadDirectory = selectedDownloadDirectory;
                        using (var client = new DsaClient())
                        {
                            // Persists the choice under the "DownloadDirectory" setting key,
                            // through a client that is disposed right after.
                            client.SetStringSetting("DownloadDirectory", selectedDownloadDirectory);
                        }
                    }
                }));
            }
        }

        private int _selectedIndex;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
                // The command properties below depend on the tab index, so their change is
                // announced too; without this a binding would keep the command from the earlier
                // tab.
                RaisePropertyChanged("SelectAllCommand");
                RaisePropertyChanged("ClearAllCommand");
            }
        }

        public ICommand DownloadSelectedCommand
        {
            // Always forwards to the list's command, whatever tab is selected.
            get { return LatestDrivers.DownloadSelectedCommand; }
        }

        // Select all is only offered on the first tab.
        public ICommand SelectAllCommand
        {
            get
            {
                switch (SelectedIndex)
                {
                    case 0:
                        return LatestDrivers.SelectAllCommand;
                    default:
                        return null;
                }
            }
        }

        public ICommand ClearAllCommand
        {
            get
            {
                // Returns null on any tab other than index 0, leaving a bound control without a
                // command.
                switch (SelectedIndex)
                {
                    case 0:
                        return LatestDrivers.ClearAllCommand;
                    default:
                        return null;
                }
            }
        }

        #endregion

        #region Constructor
        public event PropertyChangedEventHandler PropertyChanged;

        public AvailableDriversVM(SearchResult results, string defaultDownloadDirectory,
            IAvailableDriversService driverService, IDriverDownloadInstallService downloadInstallService,
            IDirectorySelector directorySelector, MainpageButtonsVM mainpageButtonsVm)
        {
            AvailableDriversHeaderVM = GetDriversHeaderVM(results, defaultDownloadDirectory, directorySelector);
            // Only drivers flagged as current reach the list; the rest of results.Drivers is not
            // shown on this page.
            var currentDrivers = results.Drivers.Where(x => x.IsCurrent).ToList();
            LatestDrivers = new AvailableDriversListVM(currentDrivers, driverService, downloadInstallService, 
                AvailableDriversHeaderVM, mainpageButtonsVm, results.Motherboard);
            DirectorySelector = directorySelector;
            // Set through the field, so no change notification is raised during construction.
            _downloadDirectory = defaultDownloadDirectory;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private AvailableDriversHeaderVM GetDriversHeaderVM(SearchResult results, string defaultDownloadDirectory, IDirectorySelector directorySelector)
        {
            // Intel motherboards get product line and name in the header and hide the OEM link.
            // Other products show only the operating system details and show the OEM link.
            if (results.CurrentProduct.IsIntelMotherboard)
            {
                return new AvailableDriversHeaderVM
                {
                    OperatingSystem = results.CurrentProduct.OperatingSystem.Name,
                    ProductLine = results.CurrentProduct.ProductLine.Name,
                    ProductName = results.CurrentProduct.ProductName.Name,
                    OperatingSystemId = results.CurrentProduct.OperatingSystem.Id,
                    DownloadDirectory = defaultDownloadDirectory,
                    ImageSource = "Resources/Pictures/CloudDownload.png",
                    ShowOptions = true,
                    directorySelector = directorySelector,
                    OSList = results.OSList,
                    IsOEMLinkVisible = false
                };
            }

            return new AvailableDriversHeaderVM
            {
                OperatingSystem = results.CurrentProduct.OperatingSystem.Name,
                DownloadDirectory = defaultDownloadDirectory,
                OperatingSystemId = results.CurrentProduct.OperatingSystem.Id,
                ImageSource = "Resources/Pictures/CloudDownload.png",
                ShowOptions = true,
                directorySelector = directorySelector,
                OSList = results.OSList,
                IsOEMLinkVisible = true
            };
        }
        #endregion
    }
}
