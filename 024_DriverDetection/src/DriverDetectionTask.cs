/*
 * Runs one driver-detection pass each time Execute is called. Every pass first gathers IDUU
 * installation-status XML from Application event-log entries timed between the last analysis time
 * and the start time. Only on some passes does it then call ScanDeviceInfomation. Last, it moves
 * any IDUU AppData XML files into the upload folder under a prefix. A static countdown, shared by
 * all instances, picks the scanning passes and is reloaded from policy when it runs out. Apart
 * from the null check in Execute, failures in status collection and file moves are logged rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Intel.DCA.Common;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using EventRecord = System.Diagnostics.Eventing.Reader.EventRecord;

namespace DriverDetection {
    public partial class DriverDetectionTask : AnalyzerTask.AnalyzerTaskBase {
        public const string ID = "DriverDetectionTask";
        public const string VersionPrefix = "SURV8_";
        private const int DefaultDriverDetectionFrequency = 7;
        private string[] xmlFiles = {
            "appdata-iduu.xml",
            "appdata-dca.xml",
            "appdata.xml"
        };
        /// <summary>
        /// Starts at 2 so that the very first call drops it to 1 and scans at once.
        /// </summary>
        private static int driverDetectionCounter = 2;

        public DriverDetectionTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) { }

        private bool PerformScanDeviceInformation(AnalyzerTask.AnalyzerTaskExecutionOptions options) {
            // With the counter at 2 and a policy frequency of 7, call 1 gives 1 and scans. Call 2
            // gives 0, reloads to 7 and skips, then calls 3 to 8 count down to 1 so call 8 scans.
            // That means one scan every 7 calls. A frequency of 1 reloads to 1 on every call, so
            // every pass scans.
            driverDetectionCounter--;
            if (driverDetectionCounter <= 0) {
                try {
                    int driverDetectionFrequency = PolicyManager.Instance.Policy.DriverDetectionFrequency;
                    // Zero or negative policy values fall back to the default so the countdown can
                    // still reach 1.
                    driverDetectionCounter = driverDetectionFrequency > 0 ? driverDetectionFrequency : DefaultDriverDetectionFrequency;
                } catch (Exception ex) {
                    options.Logger.Log(SvcLogger.LogLevel.Error,
                        "Error while setting driverDetectionCounter from policy.  Setting it to the default value: " + DefaultDriverDetectionFrequency + "\nDetails: " + ex.ToString());
                    // Any failure reading the policy, including a missing instance, leaves the
                    // counter at the default instead of 0, so it cannot stay stuck at or below
                    // zero.
                    driverDetectionCounter = DefaultDriverDetectionFrequency;
                }
            }
            // True only when the counter is exactly 1, which happens once per reload cycle.
            return driverDetectionCounter == 1;
        }

        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            // This is the only input check; later steps use options.Logger without testing it
            // again.
            if (options == null || options.Logger == null) {
                throw new System.ArgumentNullException("options", "analyzer task execution options are not set up correctly.");
            }
            options.Logger.Log(SvcLogger.LogLevel.Info, "Driver detection module started...");
            // Status collection runs on every pass, whether or not the device scan is due.
            GetIDUUDriverInstallationStatus(options);

            if (PerformScanDeviceInformation(options))
            {
                ScanDeviceInfomation(options);
            }
            else {
                options.Logger.Log(SvcLogger.LogLevel.Debug, "Skipping device scan this time. DriverDectionCount: " + driverDetectionCounter);
            }
            GetDriverScanResults(options);
            options.Logger.Log(SvcLogger.LogLevel.Info, "Driver detection module completed...");
        }

        /// <summary>
        /// Copy the backup driver files into the telemetry folder for the cloud processing.
        /// temporary copy Task for submitting back-up
        /// </summary>
        protected void GetDriverScanResults(AnalyzerTask.AnalyzerTaskExecutionOptions options) {
            // Each name is tried on its own, so a missing or failing file does not stop the
            // others.
            foreach (var xmlfile in xmlFiles) {
                var driverscan =
                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Intel\\SUR\\IDUU\\AppData\\", xmlfile);
                options.Logger.Log(SvcLogger.LogLevel.Info, "looking for the file: " + driverscan);
                if (File.Exists(driverscan))
                {
                    try
                    {
                        options.Logger.Log(SvcLogger.LogLevel.Info, "copying the file: " + driverscan);
                        string dest = Path.Combine(options.UploadDataLocation, VersionPrefix + xmlfile);
                        // Overwrite lets a file of the same name left in the upload folder be
                        // replaced. The source is deleted only after the copy succeeds, so a
                        // failed copy leaves it for the next pass.
                        File.Copy(driverscan, dest, true);
                        File.Delete(driverscan);//remove the file after done.
                    }
                    catch (Exception e)
                    { //catch exception for copying the file..
                        options.Logger.Log(SvcLogger.LogLevel.Error,
                            "error while processing a file: " + driverscan + " " + e.Message);

                    }
                }
            } //for each filename.
        }

        /// <summary>
        /// Generates an xml of Installation Status, if found.
        /// </summary>
        protected void GetIDUUDriverInstallationStatus(AnalyzerTask.AnalyzerTaskExecutionOptions options) {
            var logger = options.Logger;

            try {
                logger.Log(SvcLogger.LogLevel.Info, "Querying Event Log starts");
                // The window runs from the previous analysis time to this run's start time, and
                // only events whose provider is IDUU are kept.
                List<EventRecord> eventRecords = GetEventRecords(options.LastAnalysisTime, options.StartTime, "Application", "IDUU", logger);

                logger.Log(SvcLogger.LogLevel.Info, "installation status count: " + eventRecords.Count());
                List<XElement> installationStatusList = new List<XElement>();
                foreach (var record in eventRecords) {
                    string installationStatus = null;
                    try {
                        // The first event property is taken as the status XML text.
                        installationStatus = record.Properties.FirstOrDefault().Value as string;
                        if (!string.IsNullOrWhiteSpace(installationStatus)) {
                            installationStatusList.Add(XElement.Parse(installationStatus));
                        }
                    } catch (System.Xml.XmlException ex) {
                        logger.Log(SvcLogger.LogLevel.Error,
                            "Error parsing IDUU driver installation status. Details: " + ex + "\nRecords: " + installationStatus);
                    }
                }
                // No file is written when no record parsed, so an empty pass produces no upload.
                if (installationStatusList.Count != 0) {
                    logger.Log(SvcLogger.LogLevel.Info, "Saving installation status");
                    XElement root = new XElement("InstallationDevices", installationStatusList);
                    // All parsed elements become children of one InstallationDevices root. The
                    // file is saved under a fixed name, replacing any earlier copy.
                    root.Save(Path.Combine(options.UploadDataLocation, "SURV8_InstallationStatus.xml"));
                }
            } catch (Exception ex) {
                logger.Log(SvcLogger.LogLevel.Error,
                    "Error while getting driver installation status. Details: " + ex.ToString());
            }
        }

        /// <summary>
        /// Query windows event log instead of windows event log file to avoid occasional IOException,
        /// which happens when querying windows event log file while the file is still used by Eventlog service.
        /// </summary>
        protected List<EventRecord> GetEventRecords(DateTime afterTimestamp, DateTime beforeTimestamp, string logName, string providerName, SvcLogger logger) {
            List<EventRecord> eventRecords = new List<EventRecord>();
            // Both bounds are converted to UTC and formatted with the round-trip "o" pattern to
            // match the SystemTime attribute. Both comparisons are inclusive.
            var queryStr = string.Format(CultureInfo.InvariantCulture,
                        "*[System[ Provider[@Name = '{0}'] and TimeCreated[@SystemTime >= '{1}'] and TimeCreated[@SystemTime <= '{2}']]]",
                        providerName,
                        afterTimestamp.ToUniversalTime().ToString("o"),
                        beforeTimestamp.ToUniversalTime().ToString("o"));
            logger.Log(SvcLogger.LogLevel.Info, "every query string: " + queryStr);
            EventLogQuery eventsQuery = new EventLogQuery(logName, PathType.LogName, queryStr);
            EventLogReader logReader = new EventLogReader(eventsQuery);

            EventRecord currentRecord;
            // ReadEvent returns null once no matching events remain, which ends the loop.
            while ((currentRecord = logReader.ReadEvent()) != null) {
                eventRecords.Add(currentRecord);
            }

            return eventRecords;
        }
    }
}
