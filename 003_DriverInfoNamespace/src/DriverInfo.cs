/*
 * Holds, in one mutable object, what is gathered about a single device and its driver: the
 * hardware identity and registry locations, the driver now installed, the package available to
 * install, and fields describing a download and its install outcome. Every member is a public
 * auto-property with no validation, so callers may fill and read it in any order.
 */
using System;
using System.Linq;

namespace DriverInfoNamespace
{
    public class DriverInfo
    {
        // Hardware info
        public bool hardwareFound { get; set; }
        public string hwSignature { get; set; }         //HID\VID_8086&PID_9D3C
        public string hwDescription { get; set; }
        public string registrySubkey { get; set; }
        public string registrySuccessValue { get; set; }//DriverSuccessLastVerifyTest || HardwareDetails_ID
        public string registryVersionValue { get; set; }//DriverVersionTestedLastTime
        public bool currentDriverInstalled { get; set; }

        // Installed driver info
        public string currentDriverVersion { get; set; }
        public string currentDriverDate { get; set; }
        public string currentDriverDescription { get; set; }
        public string currentDriverManufacturer { get; set; }
        public string currentPackageDate { get; set; }
        public string currentPackageVersion { get; set; }

        // Installer file info (INF is from driver, not installer)
        public string availablePackageVersion { get; set; }
        public string availablePackageDate { get; set; }
        public string availablePackageName { get; set; }
        public string availablePackagePath { get; set; }
        public string installErrorInfo { get; set; }
        public string installerCmdLine { get; set; }
        public string logFileDirectory { get; set; }
        public string infFile { get; set; }

        // 4ID
                // 4ID Recipe Driver Info
        public bool is4ID { get; set; }
        public int DriverID { get; set; }
        public string DriverClassGUID { get; set; }

                // downloadURLInfo and fileInfo
        public string VersionBeforeInstallation { get; set; }
        public string VersionAfterInstallation { get; set; }
        public string DownloadedURL { get; set; }
        public bool IsInstallSuccessful { get; set; }

                // fileInfo
        public string Region { get; set; }
        public string InstallerName { get; set; }
        public string InstallResult { get; set; }
        public string FileName { get; set; }
        public string OS { get; set; }
        public string Bitness { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Sets the four flags to false, so a new object starts as hardware not found, driver not
        /// installed, not 4ID and install not successful. Every string property stays null and
        /// DriverID stays 0 until a caller assigns it.
        /// </summary>
        public DriverInfo()
        {
            currentDriverInstalled = false;
            hardwareFound = false;
            is4ID = false;
            IsInstallSuccessful = false;
        }
    }
}
