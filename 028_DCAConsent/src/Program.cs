/*
 * Entry point of the consent tool. It reads or creates the GUID, applies any command-line options,
 * and opens ConsentDialog only when no option has already decided the outcome. AcceptConsent and
 * DeclineConsent write the consent value to the registry and then switch the collector service,
 * undoing the registry change if the service call fails; both the option parser and the dialog's
 * worker call them. The static show and quiet flags carry state across parsed options and decide
 * what ProcessParameters returns. Logger is created lazily on first use and shared with the
 * dialog.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Intel.DCA.Config;

namespace DCAConsent
{
    static class Program
    {
        /// <summary>
        /// Stays null if reading the GUID fails, and the dialog then receives null.
        /// </summary>
        static string GUIDStr;
        /// <summary>
        /// Passed to the dialog; true selects the accept/decline button texts.
        /// </summary>
        static bool showAcceptDecline = true;
        /// <summary>
        /// Cleared once an accept or decline option has run, which also rejects any later accept,
        /// decline or quiet option.
        /// </summary>
        static bool show = true;
        /// <summary>
        /// Set by the quiet option; it suppresses the dialog even while show is still true.
        /// </summary>
        static bool quiet = false;

        static SvcLogger _logger;

        /// <summary>
        /// Checks whether the consent is set or not.
        /// </summary>
        private static bool IsConsentSet()
        {
            // Any stored status other than NotSetOrInvalid counts as set, whether accepted or
            // declined.
            return RegistryManager.GetConsent() != CONSENT_STATUS.NotSetOrInvalid;
        }

        /// <summary>
        /// Sets the registry entry for the consent to true and activates
        /// the collector service.
        /// </summary>
        public static bool AcceptConsent()
        {
            // The registry is written before the service is touched. If the service step fails,
            // the registry is set back to false so the two do not disagree.
            if (RegistryManager.SetConsent(true))
                Logger.Log(SvcLogger.LogLevel.INFO, "The consent registry is set to true.");
            else
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Couldn't set the consent registry to true!");
                return false;
            }

            if (ServiceManager.SetService(true))
                Logger.Log(SvcLogger.LogLevel.INFO, "Collector service activation is started.");
            else
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Couldn't activate the collector service!");
                // Only a successful rollback is logged; the method returns false either way.
                if (RegistryManager.SetConsent(false)) Logger.Log(SvcLogger.LogLevel.INFO, "The consent registry is set back to false.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the registry entry for the consent to false and deactivates
        /// the collector service.
        /// </summary>
        public static bool DeclineConsent()
        {
            // Mirror of AcceptConsent, rolling the registry back to true if deactivation fails.
            if (RegistryManager.SetConsent(false))
                Logger.Log(SvcLogger.LogLevel.INFO, "The consent registry is set to false.");
            else
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Couldn't set the consent registry to false!");
                return false;
            }

            if (ServiceManager.SetService(false))
                Logger.Log(SvcLogger.LogLevel.INFO, "Collector service deactivation is started.");
            else
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Couldn't deactivate the collector service!");
                if (RegistryManager.SetConsent(true)) Logger.Log(SvcLogger.LogLevel.INFO, "The consent registry is set back to true.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses command line parameters.
        /// </summary>
        /// <returns>true if the consent dialog must be shown after parameter processing</returns>
        private static bool ProcessParameters(string[] parameters)
        {
            try
            {
                // Collect and process command line parameters.
                parameters = parameters.Skip(1).ToArray();                                             //Skiping app Path
                if (parameters.Length > 0)
                    foreach (string s in parameters)
                    {
                        // Leading spaces and dashes are stripped and case is ignored, so
                        // "--Accept", "-a" and "A" all match. Unknown options fall through and are
                        // ignored.
                        switch (s.TrimStart(' ', '-').ToLower())
                        {
                            case "accept":
                            case "a":
                                try
                                {
                                    // A second accept or decline, or one after quiet's check has
                                    // passed, stops parsing and returns false, so no dialog opens.
                                    if (!show)
                                    {
                                        Logger.Log(SvcLogger.LogLevel.ERROR, "Cannot process accept, decline and quite together");
                                        System.Windows.Forms.Application.Exit();
                                        return false;
                                    }
                                    // The return value is not checked; failures are only logged
                                    // inside AcceptConsent.
                                    AcceptConsent();
                                    show = false;
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(SvcLogger.LogLevel.ERROR, "Couldn't process accept/yes option: " + e.Message);
                                }

                                break;


                            case "decline":
                            case "d":
                                try
                                {
                                    if (!show)
                                    {
                                        Logger.Log(SvcLogger.LogLevel.ERROR, "Cannot process accept, decline and quite together");
                                        System.Windows.Forms.Application.Exit();
                                        return false;
                                    }
                                    DeclineConsent();
                                    show = false;
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(SvcLogger.LogLevel.ERROR, "Couldn't process decline/no option: " + e.Message);
                                }

                                break;

                            case "install":
                            case "i":
                                // Recognised, but has no effect here.
                                break;

                            case "quiet":
                            case "q":
                                // Quiet leaves show true, so an accept or decline after quiet
                                // still runs while the dialog stays suppressed.
                                if (!show)
                                {
                                    Logger.Log(SvcLogger.LogLevel.ERROR, "Cannot process accept, decline and quite together");
                                    System.Windows.Forms.Application.Exit();
                                    return false;
                                }

                                // An existing consent, accepted or declined, is reset to declined.
                                if (IsConsentSet())
                                    DeclineConsent();
                                quiet = true;
                                break;
                        }
                    }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.WARNING, "Couldn't process parameters: " + e.Message);
            }

            // With no options this returns true and the dialog opens; "-q" or "-a" alone returns
            // false.
            return show && !quiet;
        }

        public static SvcLogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    // The data folder is created before the logger so its log file has a place to
                    // go; CreateDirectory does nothing if the folder already exists.
                    string dataPath = Intel.DCA.Config.Folders.DefaultDataPathStr;
                    System.IO.Directory.CreateDirectory(dataPath);
                    _logger = new SvcLogger(dataPath, "ICIP", "SURV8_ICIP.log");
                }
                return _logger;
            }

            set
            {
                // Null assignments are ignored and the current logger is kept.
                if (value != null)
                {
                    _logger = value;
                }
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Get GUID when necessary
            try
            {
                // A failure is logged and startup continues with GUIDStr null.
                GUIDStr = RegistryManager.GetOrSetGUID(true);
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Cannot get GUID or consent from SUR registries: " + e.Message);
            }

            try
            {
                // When no dialog is needed, Main returns without opening one.
                if (!ProcessParameters(Environment.GetCommandLineArgs()))
                    System.Windows.Forms.Application.Exit();
                else
                {
                    Logger.Log(SvcLogger.LogLevel.INFO, "Starting ICIP.");
                    Application.Run(new ConsentDialog(GUIDStr, Logger, showAcceptDecline));
                }
            } catch (NotSupportedException e)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Error getting command line arguments: " + e.Message);
            }
        }
    }
}
