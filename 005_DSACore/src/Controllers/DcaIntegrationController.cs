/*
 * Builds XML reports about devices and their drivers and writes them out. LogForDca turns one
 * install result into an event log entry, while GetAllHardwareInfo collects devices, picks one
 * driver per device and hands the list to LogDetectionData, which serializes it with
 * CreateDcaDetectionData into a file under the common application data folder. Both XML builders
 * pass hardware IDs through FormatHardwareSignatureForDca. The static _time clock, set by the
 * constructor or SetDateTime, stamps only the detection report; the install report reads
 * DateTime.UtcNow directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using DSACore.Controllers.Computer;
using DSACore.Interfaces;
using DSACore.Models;
using DSAUtility;

namespace DSACore.Controllers
{
    public class DcaIntegrationController : LoggingBaseClass
    {
        /// <summary>
        /// Every install-status entry is written with this same event ID, whether it reports
        /// success or failure.
        /// </summary>
        private const int INSTALL_STATUS_EVENT_ID = 1000;
        /// <summary>
        /// Relative path that LogDetectionData appends to the ProgramData root.
        /// </summary>
        private const string SUR_DSA_APPDATA_FOLDER = @"Intel\SUR\IDUU\AppData";
        /// <summary>
        /// Static, so constructing any instance or calling SetDateTime replaces the clock for all
        /// instances.
        /// </summary>
        private static ITime _time;

        public DcaIntegrationController()
        {
            _time = new DSACore.Controllers.Computer.Time();
        }

        /// <summary>
        /// Missing matched device or driver fields are written as "Undetermined" and a null
        /// versionBeforeInstall as "Not installed", but availableUpdate.DownloadCenterRecord,
        /// availableUpdate.File and os are dereferenced without null checks.
        /// </summary>
        public void LogForDca(AvailableSoftware availableUpdate, bool isInstallSuccess, string installResult, string versionBeforeInstall, DownloadCenterOperatingSystem os)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineOnAttributes = true;

            // The writer buffers into sb, and disposing it at the end of the using block flushes
            // everything, so sb is read only after the block closes.
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("InstallationDevice");
                writer.WriteElementString("IDUUVersion", DSAUtility.Common.DsaVersionString);
                writer.WriteElementString("Region", availableUpdate.DownloadCenterRecord.Language);
                writer.WriteElementString("InstallerName", @"");
                writer.WriteElementString("OS", os.Name);
                writer.WriteElementString("Bitness", os.Is64Bit ? "64-bit" : "32-bit");
                writer.WriteElementString("DriverClassGUID", availableUpdate.MatchedDevice?.DcaClassGuid ?? "Undetermined");
                writer.WriteElementString("HardwareSignature", FormatHardwareSignatureForDca(availableUpdate.DeviceHardwareId));
                // ToShortDateString follows the current culture, unlike the package date and
                // timestamp below, which use the culture-independent "o" round-trip format.
                writer.WriteElementString("CurrentDriverDate", availableUpdate.MatchedDriver?.ReleaseDate.ToShortDateString() ?? "Undetermined");
                writer.WriteElementString("DriverDescription", availableUpdate.MatchedDriver?.Description ?? "Undetermined");
                writer.WriteElementString("DriverManufacturer", availableUpdate.MatchedDriver?.Manufacturer ?? "Undetermined");
                writer.WriteElementString("InfFilePath", availableUpdate.MatchedDriver?.InfFile ?? "Undetermined");
                writer.WriteElementString("VersionBeforeInstallation", versionBeforeInstall ?? "Not installed");
                writer.WriteElementString("VersionAfterInstallation", availableUpdate.InstalledVersion ?? "Undetermined");
                writer.WriteElementString("DriverID", availableUpdate.DownloadCenterRecord.RecordId.ToString());
                writer.WriteElementString("FileName", availableUpdate.File.Name);
                writer.WriteElementString("Type", availableUpdate.ComponentType.ToString());
                writer.WriteElementString("AvailablePackageVersion", availableUpdate.Version);
                writer.WriteElementString("AvailablePackageDate", availableUpdate.ReleaseDate.ToString("o"));
                writer.WriteElementString("AvailablePackageName", availableUpdate.DownloadCenterRecord.Name);
                writer.WriteElementString("DownloadedURL", availableUpdate.File.Url);
                writer.WriteElementString("InstallSuccessful", isInstallSuccess.ToString());
                writer.WriteElementString("InstallResult", installResult);
                writer.WriteElementString("Timestamp", DateTime.UtcNow.ToString("o"));

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // If the "IDUU" source is not registered, WriteEntry tries to create it, which needs
            // administrative rights.
            using (var log = new EventLog {Source = "IDUU"})
            {
                // A successful install is logged as SuccessAudit and any failure as Error.
                log.WriteEntry(sb.ToString(), isInstallSuccess ? EventLogEntryType.SuccessAudit : EventLogEntryType.Error, INSTALL_STATUS_EVENT_ID);
            }
        }

        /// <summary>
        /// Blocks on the asynchronous device and driver calls with Result and Wait;
        /// supportedLanguage is only traced.
        /// </summary>
        public void GetAllHardwareInfo(string supportedLanguage)
        {
            TraceMethodStart("supportedLanguage: " + supportedLanguage, nameof(GetAllHardwareInfo));
            List<AvailableSoftware> softwareList = new List<AvailableSoftware>();
            DeviceController devController = new DeviceController();
            List<Device> devices = devController.GetDevices().Result;

            DriverController dc = new DriverController();
            // Waiting here ensures the driver lookup has finished before the loop reads
            // device.Drivers.
            dc.GetDrivers(devices).Wait();
            foreach (Device device in devices)
            {
                AvailableSoftware availableSoftware = new AvailableSoftware();
                availableSoftware.MatchedDevice = device;
                // Drivers with an empty description are skipped; among the rest the newest
                // ReleaseDate wins and ties keep the earlier one. For example, an older and a
                // newer driver that both have descriptions give the newer one; if no driver has a
                // description, MatchedDriver stays null and the report shows "Undetermined".
                foreach (var d in device.Drivers)
                {
                    if (!string.IsNullOrEmpty(d.Description))
                    {
                        if (availableSoftware.MatchedDriver == null)
                        {
                            availableSoftware.MatchedDriver = d;
                        }
                        else if (d.ReleaseDate > availableSoftware.MatchedDriver.ReleaseDate)
                        {
                            availableSoftware.MatchedDriver = d;
                        }
                    }
                }
                // Every device is added, including those with no matched driver.
                softwareList.Add(availableSoftware);
            }
            // Overwrites the same file name on each call.
            LogDetectionData(softwareList, "appdata-dca.xml");
            TraceMethodEnd("", nameof(GetAllHardwareInfo));
        }

        /// <summary>
        /// Lets a caller supply a different clock, which affects the timestamp of every later
        /// detection report.
        /// </summary>
        public void SetDateTime(ITime time){
            _time = time;
        }
        /// <summary>
        /// Any exception, including the safety checks below, is traced and swallowed, so the caller
        /// gets no sign that the file was not written.
        /// </summary>
        internal void LogDetectionData(List<AvailableSoftware> availableSoftware, string logFileName)
        {
            TraceMethodStart($"availableSoftware.Count: {availableSoftware.Count}, logFileName: {logFileName}", nameof(LogDetectionData));
            try
            {
                StringBuilder sb = CreateDcaDetectionData(availableSoftware);
                // %ProgramData% is the common application data folder (Mono gives /usr/share for the latter).
                string path = Path.Combine(Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SUR_DSA_APPDATA_FOLDER);
                FileHelper fileHelper = new FileHelper();

                // Throwing here jumps to the catch, so nothing is written when the directory
                // cannot be created safely.
                if (!fileHelper.CreateSafeDirectory(path))
                {
                    throw new Exception($"{path} is not a safe directory");
                }

                string filePath = Path.Combine(path, logFileName);
                // The file's safety is checked before it is opened, so an unsafe existing path is
                // never written to.
                if (fileHelper.IsFileSafe(filePath) != FileHelper.PathSafetyEnum.Safe)
                {
                    throw new Exception($"{logFileName} is not a safe file");
                }
                // FileMode.Create truncates an existing file, so each run replaces the previous
                // report.
                using (FileStream stream = new FileStream(Path.Combine(path, logFileName), FileMode.Create,
                    FileAccess.Write))
                {
                    using (StreamWriter log = new StreamWriter(stream))
                    {
                        log.Write(sb);
                    }
                }
            }
            catch (Exception x)
            {
                DsaUtility.Logging.TraceError(x, this.GetType(), $"{availableSoftware}, {logFileName}",
                    nameof(LogDetectionData));
            }

            TraceMethodEnd("", nameof(LogDetectionData));
        }

        /// <summary>
        /// Writes one Device element per list entry inside a single Devices root; an empty list
        /// yields just an empty Devices element.
        /// </summary>
        public StringBuilder CreateDcaDetectionData(List<AvailableSoftware> availableSoftware)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineOnAttributes = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Devices");
                // Read once before the loop so every Device element carries the same timestamp.
                string timestamp = _time.UtcNow.ToString("o");
                foreach (var item in availableSoftware)
                {
                    writer.WriteStartElement("Device");
                    writer.WriteElementString("DriverClassGUID", item.MatchedDevice?.DcaClassGuid ?? "Undetermined");
                    writer.WriteElementString("HardwareSignature", FormatHardwareSignatureForDca(item.DeviceHardwareId));
                    writer.WriteElementString("CurrentDriverDate",
                        item.MatchedDriver?.ReleaseDate.ToShortDateString() ?? "Undetermined");
                    writer.WriteElementString("CurrentDriverDescription",
                        item.MatchedDriver?.Description ?? "Undetermined");
                    writer.WriteElementString("CurrentDriverManufacturer",
                        item.MatchedDriver?.Manufacturer ?? "Undetermined");
                    writer.WriteElementString("CurrentDriverVersion", item.InstalledVersion ?? "Undetermined");
                    writer.WriteElementString("AvailablePackageVersion", item.Version);
                    writer.WriteElementString("AvailablePackageDate", item.ReleaseDate.ToString("o"));
                    writer.WriteElementString("AvailablePackageName", item.DownloadCenterRecord.Name);
                    writer.WriteElementString("InfFilePath", item.MatchedDriver?.InfFile ?? "Undetermined");
                    // Falls back to "False" when there is no matched driver; otherwise the flag is
                    // written as "True" or "False".
                    writer.WriteElementString("Is4ID", item.MatchedDriver?.IsOemCustomized.ToString() ?? "False");
                    writer.WriteElementString("Timestamp", timestamp);

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return sb;
        }

        /// <summary>
        /// Only IDs starting with "PCI" (case-sensitive) are changed: every "PCI\" is removed and
        /// the text is cut at the first "&amp;SUBSYS" in any case. For example,
        /// "PCI\VEN_AAAA&amp;DEV_BBBB&amp;SUBSYS_CCCC&amp;REV_01" becomes "VEN_AAAA&amp;DEV_BBBB";
        /// null, blank and non-PCI IDs come back unchanged.
        /// </summary>
        private string FormatHardwareSignatureForDca(string hardwareSignature)
        {
            TraceMethodStart(hardwareSignature ?? "", nameof(FormatHardwareSignatureForDca));
            string result = hardwareSignature;
            try
            {
                if (!string.IsNullOrWhiteSpace(result) && result.StartsWith("PCI"))
                {
                    result = result.Replace(@"PCI\", "");
                    int index = result.IndexOf(@"&SUBSYS", StringComparison.OrdinalIgnoreCase);
                    // IndexOf returns -1 when "&SUBSYS" is absent, which leaves the string whole,
                    // and a match at position 0 is also ignored, so the result is never cut to an
                    // empty string.
                    if (index > 0)
                    {
                        result = result.Substring(0, index);
                    }
                }
            }
            catch (Exception x)
            {
                // On an exception the error is traced and the value of result at that point is
                // returned.
                DsaUtility.Logging.TraceError(x, GetType(), "", nameof(FormatHardwareSignatureForDca));
            }

            TraceMethodEnd(result ?? "", nameof(FormatHardwareSignatureForDca));
            return result;
        }
    }
}
