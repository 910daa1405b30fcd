/*
 * Builds two kinds of XML report about driver updates and sends them on. LogForDca turns one
 * AvailableSoftware install attempt into an InstallationDevice document and writes it as a Windows
 * event log entry. LogDetectionData turns a whole detection result into a Devices document through
 * CreateDcaDetectionData and saves it as a file under the common application-data folder. Both
 * reports pass each hardware ID through FormatHardwareSignatureForDca and write "Undetermined"
 * where driver details are missing. There is one static instance, reached through GetInstance, and
 * the detection timestamp comes from a static ITime that SetDateTime can replace for every caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using DSAUtility;
using DSACore.Interfaces;
using DSACore.Refactor.Constants;
using DSACore.Refactor.Models;

namespace DSACore.Refactor.Controllers
{
    /// <summary>
    /// Derives from LoggingBaseClass, whose TraceMethodStart and TraceMethodEnd wrap
    /// FormatHardwareSignatureForDca.
    /// </summary>
    public class DcaIntegrationController : LoggingBaseClass
    {
        /// <summary>
        /// Event ID given to every install-status entry that LogForDca writes, whether the entry
        /// records success or error.
        /// </summary>
        private const int INSTALL_STATUS_EVENT_ID = 1000;
        /// <summary>
        /// Relative path that LogDetectionData joins to CommonApplicationData; the detection file
        /// is written inside that folder.
        /// </summary>
        private const string SUR_DSA_APPDATA_FOLDER = @"Intel\SUR\IDUU\AppData";
        private static readonly DcaIntegrationController _instance;
        /// <summary>
        /// Static, so one clock serves the single instance. Only CreateDcaDetectionData reads it;
        /// LogForDca calls DateTime.UtcNow directly.
        /// </summary>
        private static ITime _time;

        /// <summary>
        /// Runs once, before the type is first used, and creates the singleton and the default
        /// clock. SetDateTime can later replace the clock but not the instance.
        /// </summary>
        static DcaIntegrationController()
        {
            _instance = new DcaIntegrationController();
            _time = new Time();
        }

        public static DcaIntegrationController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Writes one XML document about a single install attempt to the event log. The entry type
        /// is SuccessAudit when isInstallSuccess is true and Error otherwise.
        /// </summary>
        public void LogForDca(AvailableSoftware availableUpdate, bool isInstallSuccess)
        {
            var xml = new StringBuilder();
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                NewLineOnAttributes = true
            };

            // Maps the running OS to its download-center form; its Name and Is64Bit fill the OS
            // and Bitness elements.
            var os = DsaApp.OperatingSystems.GetDownloadCenterOS(DsaApp.OperatingSystems.GetOperatingSystem());
            // The writer targets the StringBuilder and may buffer, so xml is complete only once
            // the using block has disposed the writer; the event log write below comes after that.
            using (var writer = XmlWriter.Create(xml, settings))
            {
                // Start InstallationDevice
                writer.WriteStartDocument();
                writer.WriteStartElement("InstallationDevice");

                // This is the device information
                writer.WriteElementString("IDUUVersion", DsaApp.Settings.DsaVersionString);
                // DownloadCenterRecord, File and InstallationInfo are read without null checks, so
                // they must be set before this call; only MatchedDevice and MatchedDriver may be
                // null.
                writer.WriteElementString("Region", availableUpdate.DownloadCenterRecord.Language);
                writer.WriteElementString("InstallerName", "");
                writer.WriteElementString("OS", os.Name);
                writer.WriteElementString("Bitness", os.Is64Bit ? "64-bit" : "32-bit");
                writer.WriteElementString("DriverClassGUID",
                    availableUpdate.MatchedDevice?.DcaClassGuid ?? "Undetermined");
                writer.WriteElementString("HardwareSignature", FormatHardwareSignatureForDca(availableUpdate.DeviceHardwareId));
                // A missing driver and a missing ReleaseDate both give "Undetermined". Otherwise
                // the date uses the current culture's short date pattern.
                writer.WriteElementString("CurrentDriverDate", availableUpdate.MatchedDriver?.ReleaseDate?.ToShortDateString() ?? "Undetermined");
                writer.WriteElementString("DriverDescription", availableUpdate.MatchedDriver?.Description ?? "Undetermined");
                writer.WriteElementString("DriverManufacturer",
                    availableUpdate.MatchedDriver?.Manufacturer ?? "Undetermined");
                writer.WriteElementString("InfFilePath", availableUpdate.MatchedDriver?.InfFile ?? "Undetermined");
                writer.WriteElementString("VersionBeforeInstallation",
                    availableUpdate.InstallationInfo.WmiVersionBeforeInstall ?? "Undetermined");
                writer.WriteElementString("VersionAfterInstallation",
                    availableUpdate.InstallationInfo.WmiVersionAfterInstall ?? "Undetermined");

                // This is the available software update information
                writer.WriteElementString("DriverID", availableUpdate.DownloadCenterRecord.RecordId.ToString());
                writer.WriteElementString("FileName", availableUpdate.File.Name);
                writer.WriteElementString("Type", availableUpdate.ComponentType.ToString());
                writer.WriteElementString("AvailablePackageVersion", availableUpdate.Version);
                // Round-trip ("o") ISO 8601 format, which does not depend on culture, unlike
                // CurrentDriverDate above.
                writer.WriteElementString("AvailablePackageDate", availableUpdate.ReleaseDate.ToString("o"));
                writer.WriteElementString("AvailablePackageName", availableUpdate.DownloadCenterRecord.Name);
                writer.WriteElementString("DownloadedURL", availableUpdate.File.Url);
                writer.WriteElementString("VersionBeforeInstallation",
                    availableUpdate.InstallationInfo.WmiVersionBeforeInstall ?? "Undetermined");
                writer.WriteElementString("VersionAfterInstallation",
                    availableUpdate.InstallationInfo.WmiVersionAfterInstall ?? "Undetermined");

                // This is the installation result
                writer.WriteElementString("InstallSuccessful", isInstallSuccess.ToString());
                writer.WriteElementString("InstallResult", availableUpdate.InstallationInfo.InstallResult);
                writer.WriteElementString("Timestamp", DateTime.UtcNow.ToString("o"));

                // End InstallationDevice
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // Source is the name the entry is logged under. The EventLog is disposed right after
            // its single write.
            var el = new EventLog
            {
                Source = "IDUU"
            };

            using (var eventLog = el)
            {
                eventLog.WriteEntry(
                    xml.ToString(),
                    isInstallSuccess ? EventLogEntryType.SuccessAudit : EventLogEntryType.Error,
                    INSTALL_STATUS_EVENT_ID);
            }
        }

        /// <summary>
        /// Private, so GetInstance is the only way to reach the controller.
        /// </summary>
        private DcaIntegrationController()
        {
        }

        /// <summary>
        /// Replaces the shared static clock, for example with a fixed time so that Timestamp values
        /// from CreateDcaDetectionData repeat. The change affects every later call on the instance.
        /// </summary>
        public void SetDateTime(ITime time)
        {
            _time = time;
        }

        /// <summary>
        /// Writes the detection XML to a file named logFileName in the app-data folder. Any
        /// failure, including the safety checks below, is caught and traced rather than thrown, so
        /// the caller gets no sign that the file was not written.
        /// </summary>
        internal void LogDetectionData(List<AvailableSoftware> availableSoftware, string logFileName)
        {
            try
            {
                var xml = CreateDcaDetectionData(availableSoftware);
                var sELxFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SUR_DSA_APPDATA_FOLDER);


                // FileHelper guards the write. The folder must be created or accepted as safe, and
                // the target path must report PathIsSafe; otherwise the thrown exception goes to
                // the catch.
                var utility = new FileHelper();
                if (!utility.CreateSafeDirectory(sELxFolder))
                {
                    throw new Exception($"{sELxFolder} is not a safe directory");
                }

                var pathName = System.IO.Path.Combine(sELxFolder, logFileName);
                if (utility.IsFileSafe(pathName) != FileHelper.PathSafetyEnum.PathIsSafe)
                {
                    // Any reason not safe is a not safe file.
                    throw new Exception($"{logFileName} is not a safe file");
                }

                // FileMode.Create overwrites an existing file of the same name, so each call
                // replaces the previous detection log.
                using (var fs = new FileStream(
                    System.IO.Path.Combine(sELxFolder, logFileName),
                    FileMode.Create,
                    FileAccess.Write))
                {
                    using (var sr = new StreamWriter(fs))
                    {
                        sr.Write(xml);
                    }
                }
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType(), $"{availableSoftware}, {logFileName}", "LogDetectionData");
            }
        }

        /// <summary>
        /// Writes one Device element per AvailableSoftware, in list order, under a single Devices
        /// root; an empty list gives an empty Devices element. The StringBuilder is returned only
        /// after the writer is disposed, so its content is complete.
        /// </summary>
        public StringBuilder CreateDcaDetectionData(List<AvailableSoftware> availableSoftware)
        {
            var xml = new StringBuilder();
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                NewLineOnAttributes = true
            };

            using (var writer = XmlWriter.Create(xml, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Devices");
                // Read once, before the loop, so every Device in one report carries the same
                // Timestamp.
                var currentTime = _time.UtcNow.ToString("o");

                foreach (var deviceUpdate in availableSoftware)
                {
                    // This Device block corresponds to a hardware ID / device
                    writer.WriteStartElement("Device");

                    writer.WriteElementString("DriverClassGUID",
                        deviceUpdate.MatchedDevice?.DcaClassGuid ?? "Undetermined");
                    writer.WriteElementString("HardwareSignature",
                        FormatHardwareSignatureForDca(deviceUpdate.DeviceHardwareId));
                    writer.WriteElementString("CurrentDriverDate",
                        deviceUpdate.MatchedDriver?.ReleaseDate?.ToShortDateString() ?? "Undetermined");
                    writer.WriteElementString("CurrentDriverDescription",
                        deviceUpdate.MatchedDriver?.Description ?? "Undetermined");
                    writer.WriteElementString("CurrentDriverManufacturer",
                        deviceUpdate.MatchedDriver?.Manufacturer ?? "Undetermined");
                    writer.WriteElementString("CurrentDriverVersion",
                        deviceUpdate.InstalledVersion ?? "Undetermined");
                    writer.WriteElementString("AvailablePackageVersion", deviceUpdate.Version);
                    writer.WriteElementString("AvailablePackageDate", deviceUpdate.ReleaseDate.ToString("o"));
                    writer.WriteElementString("AvailablePackageName", deviceUpdate.DownloadCenterRecord.Name);
                    writer.WriteElementString("InfFilePath", deviceUpdate.MatchedDriver?.InfFile ?? "Undetermined");
                    // If MatchedDriver is null the element is "False", the same casing
                    // bool.ToString produces for a real value.
                    writer.WriteElementString("Is4ID",
                        deviceUpdate.MatchedDriver?.IsOemCustomized.ToString() ?? "False");

                    // Adding DCA Data Simulation time
                    writer.WriteElementString("Timestamp", currentTime);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            return xml;
        }

        /// <summary>
        /// Shortens PCI hardware IDs by removing "PCI\" and cutting everything from the first
        /// "&amp;SUBSYS" (case-insensitive) onward. For example,
        /// "PCI\VEN_AAAA&amp;DEV_BBBB&amp;SUBSYS_CCCC&amp;REV_01" becomes "VEN_AAAA&amp;DEV_BBBB".
        /// Null, blank and non-PCI IDs come back unchanged. If an exception occurs it is traced,
        /// and the value formatted so far is returned.
        /// </summary>
        private string FormatHardwareSignatureForDca(string hardwareSignature)
        {
            TraceMethodStart(hardwareSignature ?? "", "FormatHardwareSignatureForDca");
            string formattedSignature = hardwareSignature;
            try
            {
                if (!string.IsNullOrWhiteSpace(formattedSignature) && formattedSignature.StartsWith("PCI"))
                {
                    // Replace removes every occurrence of "PCI\", not only the leading one.
                    formattedSignature = formattedSignature.Replace("PCI\\", "");
                    var subsysStartIndex = formattedSignature.IndexOf("&SUBSYS", StringComparison.OrdinalIgnoreCase);
                    // The test is greater than zero, not -1. A missing marker leaves the string
                    // whole, and a marker at position 0 also leaves it whole instead of making it
                    // empty.
                    if (subsysStartIndex > 0)
                    {
                        formattedSignature = formattedSignature.Substring(0, subsysStartIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "FormatHardwareSignatureForDca");
            }
            TraceMethodEnd(formattedSignature ?? "", "FormatHardwareSignatureForDca");
            return formattedSignature;
        }
    }
}
