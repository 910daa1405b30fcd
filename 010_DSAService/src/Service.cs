/*
 * Hosts the Windows service that runs this program's background work. OnStart sets up version data
 * and logging, then checks the .NET requirement; if that check fails, it only launches the tray
 * app. Otherwise it opens two WCF hosts and a REST listener and starts a per-minute auto-scan
 * polling loop. It then configures a shortcut, launches the tray, starts the update service, runs
 * a scan requested for after a reboot and schedules a delayed install cleanup. OnStop stops the
 * tray and closes or aborts the hosts and listener that were started.
 */
using System;
using DSAUtility;
using System.ServiceModel;
using DSAService.Source.Classes;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using DSACore;
using DSACore.Interop;
using static DSACore.Interop.ProcessExtensions;
using static DSAUtility.DsaUtility;

namespace DSAService
{
    public class Service : ServiceBase
    {
        #region Private Fields

        private const int AUTO_SCAN_POLL_START_DELAY_MS = 100;  // Avoid DB error
        private const int TRAY_START_DELAY_MS = 500;
        private const int AUTO_SCAN_POLL_INTERVAL_MS = 1000 * 60;       // One minute
        private const int INSTALL_CLEANUP_DELAY_MS = 1000 * 60 * 10;    // Ten minutes

        /// <summary>
        /// The WCF hosts are opened in OnStart and closed in OnStop; each stays null if OnStart
        /// returned or failed before opening it.
        /// </summary>
        private ServiceHost _host;
        private ServiceHost _externalHost;
        private EventLog _eventLog;
        private DSARestService.RestHttpListener _restListener;

        /// <summary>
        /// Fetches the shared SessionsContainer on each access; AutoScanPoll uses it to purge
        /// sessions on every poll.
        /// </summary>
        private DSARestService.SessionsContainer SessionsContainer => DSARestService.SessionsContainer.GetInstance();

        #endregion

        /// <summary>
        /// Entry point when the service control manager launches the process; Run blocks until the
        /// service stops.
        /// </summary>
        public static void Main()
        {
            Run(new Service());
        }

        #region System Events

        /// <summary>
        /// Step order matters: version and logging come first so later steps can log, and the .NET
        /// check comes before any host opens. An exception from any step is caught below and
        /// logged, which skips every later step while the service still counts as started.
        /// </summary>
        protected override void OnStart(string[] args)
        {

            try
            {
                Common.DsaVersion = SelfVersion.DsaVersion;
                Common.DsaVersionString = SelfVersion.DsaVersionString;
                Logging.Initialize(DsaApp.Settings.GetLogDirectory());
                DownloadController.DsaUserAgent = Common.DsaVersionString;

                Logging.TraceInformation("Starting version " + SelfVersion.DsaVersionString, GetType());

                DsaApp.Settings.LogSettings();

                if (!Common.IsRequiredDotNetVersionInstalled())
                {
                    Logging.TraceWarning("Required .NET framework version is not installed.", GetType());

                    #region Start Tray

                    // When the framework check fails, the tray is still launched in the
                    // background, then startup ends before any host is opened.
                    Task.Run(StartTray);

                    #endregion

                    return;
                }

                #region Start Services

                // A failure in any of these throws to the outer catch, so the remaining services
                // and all later steps are skipped.
                StartDsaCommunicationService();
                StartRestService();
                StartExternalService();

                #endregion

                InitializeAutoScan();

                ConfigureTrayShortcut();

                #region Start Tray

                Task.Run(StartTray);

                #endregion

                #region Start Update Service

                StartUpdateService();

                #endregion

                #region Scan On Reboot

                // The flag is read before it is cleared so a requested reboot scan runs once;
                // clearing it first would make the read return false.
                bool scanOnReboot = IsScanAfterRebootRequested();

                ClearScanAfterRebootFlag();

                // Errors from the reboot scan are swallowed so they do not skip install cleanup
                // and the startup log line.
                try
                {
                    if (scanOnReboot)
                    {
                        DsaApp.ServiceHelper.StartScanOnReboot();
                    }
                }
                catch
                {
                }

                #endregion

                InitializeInstallCleanup();

                Logging.TraceInformation("Successful startup", GetType());

            }
            catch (Exception ex)
            {
                Logging.TraceError("OnStart Exception", ex, GetType());
            }

        }

        /// <summary>
        /// Opens a WCF host for the Dsa service type; if Open throws, the rest of OnStart is
        /// skipped.
        /// </summary>
        private void StartDsaCommunicationService()
        {
            _host = new ServiceHost(typeof(DSACommunicationService.Dsa));
            _host.Open();

            Logging.TraceInformation("WCF service started", GetType());
        }

        /// <summary>
        /// StartListening signals failure by returning false; this is turned into an exception so
        /// OnStart stops here, just as it does when a WCF host fails.
        /// </summary>
        private void StartRestService()
        {
            _restListener = new DSARestService.RestHttpListener();

            if (!_restListener.StartListening())
            {
                throw new Exception("Failed to start REST service");
            }

            Logging.TraceInformation("REST service started", GetType());
        }

        private void StartExternalService()
        {
            _externalHost = new ServiceHost(typeof(DSAExternalService.External));
            _externalHost.Open();

            Logging.TraceInformation("WCF external service started", GetType());
        }

        protected override void OnPause()
        {
            Logging.TraceInformation("Service paused", GetType());
        }

        protected override void OnContinue()
        {
            Logging.TraceInformation("Service continued", GetType());
        }

        /// <summary>
        /// Stops the tray first, then shuts down both WCF hosts and the REST listener; the null
        /// checks cover starts that never reached a given host.
        /// </summary>
        protected override void OnStop()
        {
	        LoggingBaseClass.TraceMethodStart(GetType());

			#region Stop Tray

			StopTray();

            #endregion

            #region Stop Services

            if (_host != null)
            {
                // Use finally to make sure it gets closed up even if an exception occurs
                try
                {
                    // Calling Close on a faulted host would throw, so a faulted host is left for
                    // Abort in the finally block.
                    if (_host.State != CommunicationState.Faulted)
                    {
                        _host.Close();
                    }
                }
                finally
                {
                    // Abort runs whenever Close was skipped or did not complete, so the host is
                    // torn down even if Close threw; such an exception still leaves OnStop after
                    // Abort.
                    if (_host.State != CommunicationState.Closed)
                    {
                        _host.Abort();
                    }
                }
            }

            // Same close-or-abort pattern as the main host.
            if (_externalHost != null)
            {
                try
                {
                    if (_externalHost.State != CommunicationState.Faulted)
                    {
                        _externalHost.Close();
                    }
                }
                finally
                {
                    if (_externalHost.State != CommunicationState.Closed)
                    {
                        _externalHost.Abort();
                    }
                }
            }

            // Null when OnStart stopped before the REST listener was created.
            _restListener?.StopListening();

            #endregion

	        LoggingBaseClass.TraceMethodEnd(GetType());
		}

        protected override void OnShutdown()
        {

        }

        #endregion

        public Service()
        {
            InitializeComponent();
            InitializeEventLog();
        }

        /// <summary>
        /// ServiceName matches the name ProjectInstaller registers; the flags enable
        /// session-change, pause/continue and shutdown notifications.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanHandleSessionChangeEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "DSAService";
        }

        #region Event Log

        /// <summary>
        /// Creates the DSAService event source if it is not registered yet; a null log name puts it
        /// in the default Application log.
        /// </summary>
        private void InitializeEventLog()
        {
            _eventLog = new EventLog();

            if (!EventLog.SourceExists("DSAService"))
            {
                EventLog.CreateEventSource("DSAService", null);
            }

            _eventLog.Source = "DSAService";
        }

        #endregion

        #region Auto-Scan Functions

        /// <summary>
        /// Starts the polling loop in the background after AUTO_SCAN_POLL_START_DELAY_MS; OnStart
        /// does not wait for it.
        /// </summary>
        private void InitializeAutoScan()
        {
            Task.Run(async () =>
            {
                await Task.Delay(AUTO_SCAN_POLL_START_DELAY_MS);

                AutoScanPoll();
            });

            Logging.TraceInformation("Auto-scan initialized", GetType());
        }

        /// <summary>
        /// Each call does one poll and then schedules the next call on a new task after
        /// AUTO_SCAN_POLL_INTERVAL_MS. As a result, polls never overlap, a long scan pushes back
        /// the next poll, and the loop continues even when a poll throws.
        /// </summary>
        private void AutoScanPoll()
        {
            try
            {
                var settings = DsaApp.Settings.GetAutoCheckScanFrequency();

                // With the frequency set to Never, no scan times are read or written, but orphaned
                // sessions are still purged below.
                if (settings != AutoCheckScanFrequency.Never)
                {
                    var nextScan = DsaApp.Settings.GetAutoCheckScanNextScan();
                    var lastScan = DsaApp.Settings.GetAutoCheckScanLastScan();

                    // MinValue means no next-scan time is stored yet, so this poll only schedules
                    // the first scan and does not scan; stored times are compared with UtcNow.
                    if (nextScan == DateTime.MinValue)
                    {
                        nextScan = DsaApp.AutoCheckScan.CalculateNextScanTime(settings);
                        DsaApp.Settings.SetAutoCheckScanNextScan(nextScan);

                        Logging.TraceInformation($"First scan time set to {DsaApp.Settings.GetAutoCheckScanNextScan().ToLocalTime()}.", GetType());
                    }
                    else if (DateTime.UtcNow > nextScan)
                    {
                        // Reached only once the stored next-scan time has passed; a MinValue
                        // last-scan time marks the very first scan.
                        if (lastScan == DateTime.MinValue)
                        {
                            Logging.TraceInformation($"Starting first scan.", GetType());
                        }
                        else
                        {
                            Logging.TraceInformation($"Starting scan. Last scan was at {lastScan.ToLocalTime()}, {(DateTime.UtcNow - lastScan)} ago.", GetType());
                        }

                        bool success = false;

                        try
                        {
                            // Runs the scan-and-download step synchronously on this poll's task,
                            // with the English language and false as fixed arguments.
                            new DSACore.Controllers.Flow.ScanFlowController().ScanDownloadOnly(UserLanguage.En, false);
                            success = true;

                            Logging.TraceInformation($"Found {DsaApp.Settings.GetNumberUpdatesAvailable()} updates.", GetType());
                        }
                        catch (Exception ex)
                        {
                            Logging.TraceError("Auto-scan failed", ex, GetType());
                        }

                        // Set the time for the next scan

                        if (success)
                        {
                            // After a success, the next time comes from the configured frequency;
                            // after a failure, the retry is one hour later. For example, a scan
                            // that fails at 10:00 UTC stores 11:00 UTC, and the per-minute polls
                            // skip scanning until then.
                            nextScan = DsaApp.AutoCheckScan.CalculateNextScanTime(settings);
                        }
                        else
                        {
                            nextScan = DateTime.UtcNow.AddHours(1);
                        }

                        DsaApp.Settings.SetAutoCheckScanNextScan(nextScan);

                        Logging.TraceInformation($"Next scan at {DsaApp.Settings.GetAutoCheckScanNextScan().ToLocalTime()}", GetType());
                    }
                }

                // Purge orphaned sessions
                SessionsContainer.PurgeSessions();
            }
            catch (Exception ex)
            {
                Logging.TraceError("Auto-scan poll failed", ex, GetType());
            }

			// Task loop
			Task.Run(async () =>
            {
                // Scheduled outside the try so a failed poll still leads to the next one.
                await Task.Delay(AUTO_SCAN_POLL_INTERVAL_MS);

                AutoScanPoll();
            });
        }

        #endregion

        #region Tray

        /// <summary>
        /// Waits for a logged-in user. While no active session exists, or the check throws, it
        /// retries on a new task every TRAY_START_DELAY_MS with no limit. Once a session is found,
        /// it launches DSATray.exe through StartProcessAsCurrentUser.
        /// </summary>
        private void StartTray()
        {
            try
            {
                if (!ActiveUserSessionExists())
                {
                    // No active user session

                    Task.Run(async () =>
                    {
                        await Task.Delay(TRAY_START_DELAY_MS);

                        StartTray();
                    });

                    return;
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed checking for active user session", ex, GetType());

                Task.Run(async () =>
                {
                    await Task.Delay(TRAY_START_DELAY_MS);

                    StartTray();
                });

                return;
            }

            try
            {
                // A launch failure here is only logged and not retried, unlike the session check
                // above.
                var filePath = Path.Combine(Common.ProgramFilesDir, @"Intel\Driver and Support Assistant", "DSATray.exe");

                filePath.StartProcessAsCurrentUser();

                Logging.TraceInformation("Started tray (" + filePath + ")", GetType());
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to start tray", ex, GetType());
            }
        }

        /// <summary>
        /// Errors are only logged, so OnStop still goes on to close the hosts.
        /// </summary>
        private void StopTray()
        {
            try
            {
                DsaApp.ServiceHelper.StopTray();
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to stop tray", ex, GetType());
            }
        }

        #endregion

        #region Update Service

        /// <summary>
        /// Starts the separate DSAUpdateService; a false result (logged with its message) and an
        /// exception are both only logged, so OnStart carries on.
        /// </summary>
        private void StartUpdateService()
        {
            try
            {
                string errorMsg;
                var success = Common.StartService("DSAUpdateService", out errorMsg);

                if (!success)
                {
                    Logging.TraceError(errorMsg, GetType());
                    return;
                }

                Logging.TraceInformation("Started DSAUpdateService", GetType());
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to start DSAUpdateService", ex, GetType());
            }
        }

        #endregion

        #region Tray Shortcut

        /// <summary>
        /// Only on Windows 10 does it set the shortcut's System.AppUserModel.ToastActivatorCLSID
        /// property to a fixed GUID; other versions are left unchanged.
        /// </summary>
        private void ConfigureTrayShortcut()
        {
            if (!Common.IsWin10)
            {
                return;
            }

            var shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs\Intel", "Intel Driver & Support Assistant.lnk");

            PropSysController.GetInstance().SetFilePropertyValue(shortcutPath, "System.AppUserModel.ToastActivatorCLSID", new Guid("{233525E0-5434-46EF-B464-FD7E45E2E145}"));
        }

        #endregion

        #region Scan After Reboot

        /// <summary>
        /// Returns true only when the startOnReboot value exists and Boolean.TryParse reads it as
        /// true, for which case does not matter. A missing value gives false silently, and an
        /// unparsable or unreadable value gives false with an error log.
        /// </summary>
        private bool IsScanAfterRebootRequested()
        {
            try
            {
                var registry = RegistryController.GetInstance();

                if (!registry.DoesValueExist(Microsoft.Win32.RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant", "startOnReboot"))
                {
                    return false;
                }

                var value = registry.GetStringValue(Microsoft.Win32.RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant", "startOnReboot");

                if (Boolean.TryParse(value, out bool scanOnReboot))
                {
                    return scanOnReboot;
                }
                else
                {
                    Logging.TraceError("Error parsing startOnReboot registry value: " + value, GetType());
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError($"Error checking startOnReboot registry value: {ex}", GetType());
            }

            return false;
        }

        /// <summary>
        /// Clears the flag only when the value exists, so no registry value is created on machines
        /// that never set it.
        /// </summary>
        private void ClearScanAfterRebootFlag()
        {
            try
            {
                var registry = RegistryController.GetInstance();

                if (!registry.DoesValueExist(Microsoft.Win32.RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant", "startOnReboot"))
                {
                    return;
                }

                // Clear
                registry.SetStartOnRebootFlag(false);
            }
            catch (Exception ex)
            {
                Logging.TraceError($"Error clearing startOnReboot registry value: {ex}", GetType());
            }
        }

        #endregion

        #region Install Cleanup

        /// <summary>
        /// Runs Uninstall.InstallCleanup once on a background task after INSTALL_CLEANUP_DELAY_MS;
        /// OnStart does not wait for it.
        /// </summary>
        private void InitializeInstallCleanup()
        {
            Task.Run(async () =>
            {
                await Task.Delay(INSTALL_CLEANUP_DELAY_MS);

                var cleanup = new Uninstall();
                cleanup.InstallCleanup();
            });

            Logging.TraceInformation("Install cleanup initialized", GetType());
        }

        #endregion
    }
}
