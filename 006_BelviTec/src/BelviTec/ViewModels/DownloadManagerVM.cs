/*
 * Holds the download-manager page state. The download list is created once in the constructor,
 * while the header is rebuilt from the current product on every Load. Load must run before the
 * list is used. It hands the new header to the list before calling the list's own Load, so that
 * call sees the current product.
 */
using System;
using BelviTec.repository;

namespace BelviTec.ViewModels
{
    public class DownloadManagerVM
    {
        public DownloadManagerVM(IAvailableDriversService availableDriversService, IDriverDownloadInstallService driversDownloadService, MainpageButtonsVM mainpageButtonsVM, Action showInstalls)
        {
            DownloadList = new DownloadDriverListVM(availableDriversService, driversDownloadService, mainpageButtonsVM, showInstalls);
        }

        private void SetAvailableDriversHeader(CurrentProduct currentProduct)
        {
            // Intel motherboards also show product line and name, while other products show only
            // the operating system; options are hidden in both cases.
            if (currentProduct.IsIntelMotherboard)
            {
                AvailableDriversHeaderVM = new AvailableDriversHeaderVM
                {
                    OperatingSystem = currentProduct.OperatingSystem.Name,
                    ShowOptions = false,
                    ProductLine = currentProduct.ProductLine.Name,
                    ProductName = currentProduct.ProductName.Name,
                    ImageSource = "Resources/Pictures/ComponentBoard.png"
                };
                return;
            }
            AvailableDriversHeaderVM = new AvailableDriversHeaderVM
            {
                OperatingSystem = currentProduct.OperatingSystem.Name,
                ShowOptions = false,
                ImageSource = "Resources/Pictures/ComponentBoard.png"
            };
        }

        public void Load(CurrentProduct currentProduct, bool newSearchPerformed)
        {
            SetAvailableDriversHeader(currentProduct);
            DownloadList.AvailableDriversHeaderVM = AvailableDriversHeaderVM;
            DownloadList.Load(newSearchPerformed);
        }

        public AvailableDriversHeaderVM AvailableDriversHeaderVM { get; set; }

        public DownloadDriverListVM DownloadList { get; set; }
    }
}
