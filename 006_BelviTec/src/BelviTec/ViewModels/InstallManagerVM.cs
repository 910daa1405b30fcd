using System;
using System.Diagnostics.CodeAnalysis;
using DSACore.Models;
using BelviTec.Installation;
using BelviTec.repository;

namespace BelviTec.ViewModels
{
    /// <summary>
    /// View Model for ListInstallManager
    /// </summary>
    public class InstallManagerVM
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallManagerVM" /> class.
        /// </summary>
        /// <param name="currentProduct">Current product</param>
        /// <param name="driversDownloadService">Installation service class</param>
        /// <param name="manMainpageButtonsVm">Main buttons view model</param>
        /// <param name="results">The results.</param>
        public InstallManagerVM(CurrentProduct currentProduct, IDriverDownloadInstallService driversDownloadService, MainpageButtonsVM manMainpageButtonsVm, SearchResult results)
        {
            // Only Intel motherboards get product line and product name in the header. Other
            // products carry just the OS, so going back to the Write-In screen can restore only
            // the OS.
            if (currentProduct.IsIntelMotherboard)
            {
                AvailableDriversHeaderVM = new AvailableDriversHeaderVM
                {
                    OperatingSystem = currentProduct.OperatingSystem.Name,
                    ShowOptions = false,
                    ProductLine = currentProduct.ProductLine.Name,
                    ProductName = currentProduct.ProductName.Name,
                    ImageSource = "Resources/Pictures/IntelBoard.png",
                    //below parameters are added, if user wants to get back to Write-In screen
                    ProductLineId = currentProduct.ProductLine.Id,
                    ProductNameId = currentProduct.ProductName.Id,
                    OperatingSystemId = currentProduct.OperatingSystem.Id
                };
            }
            else
            {
                AvailableDriversHeaderVM = new AvailableDriversHeaderVM
                {
                    OperatingSystem = currentProduct.OperatingSystem.Name,
                    ShowOptions = false,
                    ImageSource = "Resources/Pictures/IntelComponent.png",
                    //below parameters are added, if user wants to get back to Write-In screen
                    OperatingSystemId = currentProduct.OperatingSystem.Id
                };
            }
            InstallList = new InstallDriverListVM(driversDownloadService, manMainpageButtonsVm, results);
        }

        /// <summary>
        /// Gets or sets the download drivers header vm.
        /// </summary>
        /// <value>
        /// The download drivers header vm.
        /// </value>
        public AvailableDriversHeaderVM AvailableDriversHeaderVM { get; set; }

        /// <summary>
        /// Gets or sets the downloads list.
        /// </summary>
        /// <value>
        /// The downloads list.
        /// </value>
        public InstallDriverListVM InstallList { get; set; }
    }
}
