/*
 * Scans the machine for available software, then builds a system inventory and a report from the
 * result. ScanDownloadOnly does the software lookup alone, and Scan adds the DirectX report,
 * inventory and report steps on top of it. Failures in the inventory or report steps are only
 * logged: the detection result is returned either way, with the inventory or report path left
 * unset.
 */
using DSACore.Controllers.Computer;
using DSACore.Models;
using DSAUtility;
using System.Linq;

namespace DSACore.Controllers.Flow
{
    public class ScanFlowController : LoggingBaseClass
    {
        public DetectionResult Scan(UserLanguage userLanguage, bool userInitiated = true)
        {
            TraceMethodStart($"userInitiated: {userInitiated}, userLanguage: {userLanguage}");

            // Start DirectX report running in background as we don't need to wait on it
            new DirectXController().StartDirectXReportAsync();

            // The DirectX report is started first so it runs alongside the lookup; its result is
            // not awaited here.
            DetectionResult detectionResult = ScanDownloadOnly(userLanguage, userInitiated);

            SystemInventoryController systemInventoryController = new SystemInventoryController();
            // Order matters: driver entries found by the lookup are added to the inventory before
            // cleanup, and the report is built from the finished inventory.
            if (systemInventoryController.PopulateInventory())
            {
                // Only entries of type Driver are passed to AddMissingProducts; other software
                // types are not added to the inventory.
                systemInventoryController.AddMissingProducts(detectionResult.AvailableSoftware.Where(software => software.Type == AvailableSoftwareType.Driver).ToList());
                systemInventoryController.InventoryCleanup();
                detectionResult.SystemInventory = systemInventoryController.SystemInventory;

                SystemReportController systemReportController = new SystemReportController();
                if (systemReportController.GenerateReport(detectionResult.SystemInventory))
                {
                    // The report path is set only when generation succeeds.
                    detectionResult.SystemInventoryReportPath = systemReportController.ReportFilePath;
                }
                else
                {
                    DsaUtility.Logging.TraceError("Error generating System Report", GetType());
                }
            }
            else
            {
                DsaUtility.Logging.TraceError("Error populating System Inventory", GetType());
            }

            TraceMethodEnd();
            return detectionResult;
        }

        /// <summary>
        /// Each call builds its own AvailableSoftwareController, wired to new device, driver,
        /// download-center, system information and WMI controller instances.
        /// </summary>
        public DetectionResult ScanDownloadOnly(UserLanguage userLanguage, bool userInitiated = true)
        {
            DetectionResult detectionResult = new DetectionResult();

            WmiSearchController wmiSearchController = new WmiSearchController();
            AvailableSoftwareController availableSoftwareController = new AvailableSoftwareController()
            {
                Devices = new DeviceController(),
                Drivers = new DriverController(),
                DownloadCenterOperatingSystem = new Network.DownloadCenterOperatingSystemController(),
                DownloadCenterRecord = new Network.DownloadCenterRecordController(),
                SystemInformation = new SystemInformationController(),
                WmiSearch = wmiSearchController
            };

            // The operating system and the system flag come back as out parameters and are copied
            // onto the result beside the software list.
            detectionResult.AvailableSoftware = availableSoftwareController.GetAvailableSoftware(userLanguage, userInitiated, out DownloadCenterOperatingSystem os, out bool isIntelSystem);
            detectionResult.OperatingSystem = os;
            detectionResult.IsIntelSystem = isIntelSystem;
            return detectionResult;
        }
    }
}
