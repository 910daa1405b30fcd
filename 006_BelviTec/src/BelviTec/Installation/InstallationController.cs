/*
 * Builds an install queue from driver download history and runs each driver's installer, judging
 * success by comparing WMI driver versions read before and after. LoadInstallQueueDrivers keeps
 * history records for the current OS and motherboard whose files still exist, matches them to
 * available updates by File.Url, and can narrow them with DriversToInstallList. InstallDriver
 * reads the WMI version, then either extracts a zip and runs an executable from it or runs the
 * downloaded file directly. It then reads WMI again and sets IsInstallSuccessful. Installers run
 * hidden and are waited on synchronously, and any exception is traced and rethrown to the caller.
 */
using DSACore.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;

namespace BelviTec.Installation
{
    public class InstallationController
    {
        /// <summary>
        /// Get-only and never reassigned; InstallFlowController holds this same list, so the Clear
        /// in LoadInstallQueueDrivers empties what it sees.
        /// </summary>
        public List<AvailableUpdate> InstallQueue { get; } = new List<AvailableUpdate>();

        /// <summary>
        /// Ids are compared with File.Url; null admits every matched driver, while an empty list
        /// admits none.
        /// </summary>
        public List<string> DriversToInstallList { get; set; }

        /// <summary>
        /// Rebuilds the queue from the visible install history. A record qualifies when its OS and
        /// motherboard ids match and its downloaded file still exists on disk, and it then resolves
        /// to the available update with the same File.Url. Each record adds its match, so two
        /// qualifying records for one driver queue the same update twice.
        /// </summary>
        public void LoadInstallQueueDrivers(int currentMotherboardId, List<AvailableUpdate> availableUpdates,
            int currentOsId)
        {
            InstallQueue.Clear();

            List<DriverInstallHistory> downloadHistoryRecords;
            using (DsaClient client = new DsaClient())
            {
                downloadHistoryRecords = client.GetVisibleDriverInstallHistory().ToList();
            }

            foreach (var historyRecord in downloadHistoryRecords.Where(
                ( hr ) => hr.OsId == currentOsId && hr.ProductNameId == currentMotherboardId ))
            {
                if (File.Exists(Path.Combine(historyRecord.DownloadFolder, historyRecord.FileName)))
                {
                    var matchedDriver = availableUpdates.FirstOrDefault(( update ) => update.File.Url == historyRecord.DriverId);

                    if (matchedDriver != null)
                    {
                        // The download folder is recorded even when the filter below excludes the
                        // driver; with several records, the last one wins.
                        matchedDriver.InstallationInfo.DownloadedFileDirectory = historyRecord.DownloadFolder;
                        if (DriversToInstallList == null || DriversToInstallList.Contains(matchedDriver.File.Url))
                        {
                            InstallQueue.Add(matchedDriver);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here: read the before-version, run the installer, then read the
        /// after-version and compare. Traces are flushed before the installer starts so they
        /// survive a hang or crash. Any exception is traced with its full text and rethrown to
        /// InstallFlowController.
        /// </summary>
        internal void InstallDriver(AvailableUpdate availableUpdate)
        {
            try
            {
                var logMessages = new List<LogMessage>();
                logMessages.Add(new LogMessage
                {
                    Message = "InstallationController: Starting installer",
                    Timestamp = System.DateTime.Now,
                });

                // Takes the text after the last dot, so 'drv.ZIP' gives 'ZIP'; a name with no dot
                // yields the whole name, which then runs as a direct installer.
                string installFileExt = availableUpdate.File.Name.Split('.').LastOrDefault();

                logMessages.Add(new LogMessage
                {
                    Message = $"InstallationController: extension is {installFileExt}",
                    Timestamp = System.DateTime.Now,
                });

                // The WMI lookup needs both the parsed hardware signature and the device class
                // guid.
                if (!string.IsNullOrWhiteSpace(availableUpdate.HwSignature4IdParsed)
                 && !string.IsNullOrWhiteSpace(availableUpdate.Device?.ClassGuid))
                {
                    var wmiInfoBefore = GetDriverWmiInfo(availableUpdate.HwSignature4IdParsed,
                                                         availableUpdate.Device.ClassGuid);
                    // When WMI has no match, an empty before-version is stored, which later makes
                    // the install count as unsuccessful.
                    availableUpdate.InstallationInfo.WmiVersionBeforeInstall = (wmiInfoBefore == null) ? "" : wmiInfoBefore.Version;
                }
                else
                {
                    logMessages.Add(new LogMessage
                    {
                        Message = $"InstallationController: Couldn't determine before version via WMI because HwSignature ({availableUpdate.HwSignature4IdParsed} and/or ClassGuid ({availableUpdate.Device?.ClassGuid ?? "Device null"}) are missing for {availableUpdate.File.Url}.",
                        Timestamp = System.DateTime.Now,
                    });
                }

                logMessages.Add(new LogMessage
                {
                    Message = $"InstallationController: Beginning install of " +
                              $"file {availableUpdate.File.Name}",
                    Timestamp = System.DateTime.Now,
                });

                using (DsaClient client = new DsaClient())
                {
                    client.TraceInformationMessages(logMessages.ToArray());
                }
                logMessages.Clear();

                if (string.Equals(installFileExt, "zip", StringComparison.OrdinalIgnoreCase))
                {
                    InstallZipTypeFile(availableUpdate.InstallationInfo.DownloadedFileDirectory,
                                       availableUpdate.File.Name);
                }
                else
                {
                    // The exit-code records returned here are discarded; only the traces keep
                    // them.
                    InstallOtherTypeFile(availableUpdate.InstallationInfo.DownloadedFileDirectory,
                                         availableUpdate.File.Name);
                }

                logMessages.Add(new LogMessage
                {
                    Message = $"InstallationController: Installation is completed",
                    Timestamp = System.DateTime.Now,
                });

                if (!string.IsNullOrWhiteSpace(availableUpdate.HwSignature4IdParsed)
                 && !string.IsNullOrWhiteSpace(availableUpdate.Device?.ClassGuid))
                {
                    var wmiInfoAfter = GetDriverWmiInfo(availableUpdate.HwSignature4IdParsed,
                                                        availableUpdate.Device.ClassGuid);

                    if (wmiInfoAfter != null)
                    {
                        // GetDriverWmiInfo always sets InfFile to a path or an empty string, so
                        // Equals has a non-null receiver; a null Driver or InfFile argument
                        // compares unequal and logs the mismatch.
                        if (!wmiInfoAfter.InfFile.Equals(availableUpdate.Driver?.InfFile, StringComparison.OrdinalIgnoreCase))
                        {
                            logMessages.Add(new LogMessage
                            {
                                Message = $"InstallationController: WMI InfFile ({wmiInfoAfter.InfFile}) different from Setup API InfFile ({availableUpdate.Driver?.InfFile ?? "Driver null"}) for {availableUpdate.File.Url}",
                                Timestamp = System.DateTime.Now,
                            });
                        }
                        if (availableUpdate.Driver == null)
                        {
                            availableUpdate.Driver = new Driver();
                            logMessages.Add(new LogMessage
                            {
                                Message = $"InstallationController: creating Driver object for {availableUpdate.File.Url}",
                                Timestamp = System.DateTime.Now,
                            });
                        }
                        // The WMI inf path overwrites whatever Setup API value the driver held.
                        availableUpdate.Driver.InfFile = wmiInfoAfter.InfFile;
                        availableUpdate.InstallationInfo.WmiVersionAfterInstall = wmiInfoAfter.Version;
                    }
                }
                else
                {
                    logMessages.Add(new LogMessage
                    {
                        Message = $"InstallationController: Couldn't determine after version via WMI because HwSignature ({availableUpdate.HwSignature4IdParsed} and/or ClassGuid ({availableUpdate.Device?.ClassGuid ?? "Device null"}) are missing for {availableUpdate.File.Url}.",
                        Timestamp = System.DateTime.Now,
                    });
                }

                // Success depends only on the WMI versions; installer exit codes are traced but
                // never consulted.
                availableUpdate.InstallationInfo.IsInstallSuccessful =
                        IsDriverSuccessfullyInstalled(availableUpdate.InstallationInfo);

                logMessages.Add(new LogMessage
                {
                    Message = $"InstallationController: Install successful? {availableUpdate.InstallationInfo.IsInstallSuccessful}.",
                    Timestamp = System.DateTime.Now,
                });

                using (DsaClient client = new DsaClient())
                {
                    client.TraceInformationMessages(logMessages.ToArray());
                }
            }
            catch (Exception ex)
            {
                using (DsaClient client = new DsaClient())
                {
                    client.TraceError($"InstallationController: Installation failed with exception: {ex}", false);
                }
                throw;
            }
        }

        /// <summary>
        /// Runs the downloaded file as a hidden process from its own folder and waits for it. It
        /// then waits for any child processes left running and returns one exit-code record per
        /// process, parent first.
        /// </summary>
        private static List<Dictionary<string,object>> InstallOtherTypeFile(string installFilePath, string installFileName)
        {
            var logMessages = new List<Dictionary<string, object>>();

            // Installing other extension file
            // Start a new instance of the launched installer.
            Process parentProcess = new Process();

            List<Process> childProcessesList = new List<Process>();

            parentProcess.StartInfo.FileName = Path.Combine(installFilePath, installFileName);
            parentProcess.StartInfo.UseShellExecute = false;
            parentProcess.StartInfo.CreateNoWindow = true;
            parentProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            parentProcess.StartInfo.Verb = "runas";
            parentProcess.StartInfo.WorkingDirectory = installFilePath;
            parentProcess.Start();

            // Read before waiting, because Process.ProcessName cannot be read once the process has
            // exited; the id is needed for the child query.
            var parentProcessId = parentProcess.Id;
            var parentProcessName = parentProcess.ProcessName;

            // There is no timeout, so an installer that never exits blocks the install thread.
            parentProcess.WaitForExit();

            var dsaLogMessages = new List<LogMessage>();

            dsaLogMessages.Add(new LogMessage
            {
                Message = $"InstallationController: Main process exit with ErrorCode = {parentProcess.ExitCode}",
                Timestamp = System.DateTime.Now,
            });

            // Record shape: ProcessExitCode maps to Name, a ChildProcess flag as the string
            // 'false' or 'true', and ExitCode as text.
            Dictionary<string, object> errorCode = new Dictionary<string, object>
            {
                {
                    "ProcessExitCode", new Dictionary<string, object>()
                    {
                        {"Name", parentProcessName},
                        {"ChildProcess", "false"},
                        {"ExitCode", parentProcess.ExitCode.ToString()}
                    }
                }
            };

            logMessages.Add(errorCode);

            // Get all child processes of the parent process
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("Select * From Win32_Process Where ParentProcessID={0}", parentProcessId));
            // Win32_Process lists only running processes, so children that exited before the
            // parent finished are not collected, and neither are grandchildren.
            foreach (var item in searcher.Get())
            {
                // Process.GetProcessById throws if a child exits between the query and this
                // lookup, and that exception propagates up through InstallDriver.
                childProcessesList.Add(Process.GetProcessById(Convert.ToInt32(item["ProcessID"])));
            }

            foreach (Process childProcess in childProcessesList)
            {
                // Each child that is still running is awaited in turn, also without a timeout.
                if (!childProcess.HasExited)
                {
                    childProcess.WaitForExit();
                }

                dsaLogMessages.Add(new LogMessage
                {
                    Message = $"InstallationController: Child process exit with ErrorCode = {childProcess.ExitCode}",
                    Timestamp = System.DateTime.Now,
                });

                errorCode = new Dictionary<string, object>
            {
                {
                    "ProcessExitCode", new Dictionary<string, object>()
                    {
                        {"Name", childProcess.ProcessName},
                        {"ChildProcess", "true"},
                        {"ExitCode", childProcess.ExitCode.ToString()}
                    }
                }
            };

                logMessages.Add(errorCode);
            }

            dsaLogMessages.Add(new LogMessage
            {
                Message = $"InstallationController: Child processes exit",
                Timestamp = System.DateTime.Now,
            });

            using (DsaClient client = new DsaClient())
            {
                client.TraceInformationMessages(dsaLogMessages.ToArray());
            }

            return logMessages;
        }

        /// <summary>
        /// Extracts the zip into an 'extract' folder beside it, runs one executable from it hidden,
        /// waits, then deletes the folder. Any leftover folder is removed first, since
        /// ZipFile.ExtractToDirectory throws when a target file already exists.
        /// </summary>
        private static void InstallZipTypeFile(string installFilePath, string installFileName)
        {
            // Installing Zip extension file
            Process zipProcess = new Process();
            var installFile = Path.Combine(installFilePath, installFileName);
            var extractPath = Path.Combine(installFilePath, "extract");

            //Delete only if prev. folder exist
            if (Directory.Exists(extractPath))
                Directory.Delete(extractPath, true);

            ZipFile.ExtractToDirectory(installFile, extractPath);

            // Zip Extraction successful
            var dsaLogMessages = new List<LogMessage>();

            dsaLogMessages.Add(new LogMessage
            {
                Message = $"InstallationController: Zip file extraction success to path: {extractPath}",
                Timestamp = System.DateTime.Now,
            });

            // Searches all subfolders; when several setup.exe files exist, the first in
            // enumeration order is used.
            var setupExeList = Directory.GetFiles(extractPath, "setup.exe", SearchOption.AllDirectories);

            // To find if SetUp.exe file is present in the extracted folder
            if (setupExeList.Any())
            {
                // SetUp.exe file is present
                dsaLogMessages.Add(new LogMessage
                {
                    Message = $"InstallationController: One or more setup.exe files in extracted zip file",
                    Timestamp = System.DateTime.Now,
                });

                zipProcess.StartInfo.FileName = setupExeList.First();
            }
            else
            {
                dsaLogMessages.Add(new LogMessage
                {
                    Message = $"InstallationController: No setup.exe in extracted zip file",
                    Timestamp = System.DateTime.Now,
                });

                //use first file (if there is one) with extension .exe
                var exeMatches = Directory.GetFiles(extractPath, "*.exe", SearchOption.AllDirectories);
                // Fallback: the first .exe in enumeration order. With none, the method returns
                // without running anything and leaves the extracted folder for the next zip
                // install to delete.
                var exeFile = exeMatches.FirstOrDefault();

                if (exeFile == null)
                {
                    dsaLogMessages.Add(new LogMessage
                    {
                        Message = $"InstallationController: No .exe files in {installFileName}",
                        Timestamp = System.DateTime.Now,
                    });

                    return;
                }

                zipProcess.StartInfo.FileName = exeFile;

                dsaLogMessages.Add(new LogMessage
                {
                    Message = $"InstallationController: Trying to run file - {zipProcess.StartInfo.FileName} " +
                              $"from {string.Join(",", exeMatches)} file(s)",
                    Timestamp = System.DateTime.Now,
                });
            }

            zipProcess.StartInfo.UseShellExecute = false;

            dsaLogMessages.Add(new LogMessage
            {
                Message = $"InstallationController: Command line parameters: {zipProcess.StartInfo.Arguments}",
                Timestamp = System.DateTime.Now,
            });

            using (DsaClient client = new DsaClient())
            {
                client.TraceInformationMessages(dsaLogMessages.ToArray());
            }

            zipProcess.StartInfo.CreateNoWindow = true;
            zipProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            zipProcess.StartInfo.Verb = "runas";
            zipProcess.Start();

            // Wait for setup to complete
            zipProcess.WaitForExit();

            // Reached only after the installer exits; an exception earlier leaves the folder in
            // place until the next zip install clears it.
            if (Directory.Exists(extractPath))
                Directory.Delete(extractPath, true);
        }

        private static bool IsDriverSuccessfullyInstalled(InstallationInfo installationInfo)
        {
            if (string.IsNullOrWhiteSpace(installationInfo.WmiVersionAfterInstall) ||
                string.IsNullOrWhiteSpace(installationInfo.WmiVersionBeforeInstall))
            {
                return false;
            }

            Version versionAfterInstall = new Version(installationInfo.WmiVersionAfterInstall);
            Version versionBeforeInstall = new Version(installationInfo.WmiVersionBeforeInstall);

            return versionAfterInstall.CompareTo(versionBeforeInstall) >= 0;
        }

        /// <summary>
        /// Scans every Win32_PnPSignedDriver entry and returns the first one whose HardWareID
        /// contains the signature and whose ClassGuid contains the guid, using ordinal,
        /// case-sensitive substring matches. Returns null when none match.
        /// </summary>
        private static WmiInfo GetDriverWmiInfo(string hwSignature4IdParsed, string driverClassGuid)
        {
            ManagementObjectSearcher managementObjectSearcher =
                new ManagementObjectSearcher(new SelectQuery("Win32_PnPSignedDriver"));

            foreach (ManagementObject signedDriver in managementObjectSearcher.Get())
            {
                if ((signedDriver["HardWareID"]?.ToString() ?? string.Empty).Contains(hwSignature4IdParsed))
                {
                    if ((signedDriver["ClassGuid"]?.ToString() ?? string.Empty).Contains(driverClassGuid))
                    {
                        // A missing DriverVersion gives an empty Version, which
                        // IsDriverSuccessfullyInstalled treats as failure.
                        var returnValues = new WmiInfo
                        {
                            Version = signedDriver["DriverVersion"]?.ToString() ?? string.Empty
                        };

                        string userWinDir = System.Environment.GetEnvironmentVariable("windir");
                        // InfFile becomes InfName under the Inf folder of windir, or empty when
                        // either the InfName property or the windir variable is missing.
                        returnValues.InfFile = (signedDriver["InfName"] != null && userWinDir != null)
                                ? Path.Combine(userWinDir, "Inf", signedDriver["InfName"].ToString())
                                : string.Empty;

                        return returnValues;
                    }
                }
            }
            return null;
        }

        private class WmiInfo
        {
            public string InfFile { get; set; }
            public string Version { get; set; }
        }
    }
}
