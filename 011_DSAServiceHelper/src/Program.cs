/*
 * Command-line entry point for a helper process that is started with a verb as its first argument.
 * Main sets up logging to a fixed file in the configured log directory and checks the required
 * .NET version, then dispatches on the verb. "resolve" reports the user's download directory for a
 * session. "install" either runs Install.Start when elevated or relaunches itself elevated with
 * the same three arguments. The remaining verbs start the tray, open a web page or stop the tray
 * over a named pipe. Past the early checks, each verb logs the result, prints it to standard
 * output and returns it as the exit code, with -1 meaning failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using DSAUtility;
using DSACommunicationServiceProxy;
using DSATrayCommunicationServiceProxy;
using static DSAUtility.DsaUtility;
using static DSAServiceHelper.Resources.Resources;
using System.ComponentModel;
using System.ServiceModel.Description;
using static DSAUtility.Common;
using System.Globalization;

namespace DSAServiceHelper
{
    class Program
    {
        private const string SERVICE_HELPER_LOG = "ServiceHelper.log";

        // The command line parameters from DSA UI and State Machine
        // ---------------------------------------------------------
        // -> DSAService.exe resolve {sessionId}
        // -> DSAService.exe install {sessionId} {downloadCenterRecordId}
        // If not running as administrator, the install call restarts the process as administrator.
        // -> DSAService.exe installstartup | stoptray | restartflag

        [STAThread]
        private static int Main(string[] args)
        {
            // -1 stays the result unless a verb explicitly succeeds. With no arguments the process
            // exits before logging is even initialized.
            var retVal = -1;
            if (args.Length == 0)
            {
                return retVal;
            }

            var logDirectory = new SettingsReadController().GetLogDirectory();
            Logging.Initialize(logDirectory, SERVICE_HELPER_LOG);

            // Workaround Assembly versioning, needs to be called after Logging.Initialize!
            // https://docs.microsoft.com/en-us/visualstudio/msbuild/assemblyinfo-task
            var versionStr = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Joins the arguments with single spaces: each one is appended with a trailing space,
            // then the last character is removed. For example, install 5 7 becomes "install 5 7 "
            // and then "install 5 7". The empty check above guarantees the builder is never empty
            // here.
            Logging.TraceInformation($"Started version {versionStr} with arguments: {args.Aggregate(new StringBuilder(),
                    (sb, arg) => sb.AppendFormat("{0} ", arg),
                    sb => sb.Remove(sb.Length - 1, 1).ToString())
                }", typeof(Program));

            // Without the required runtime only installstartup may go on, and it then skips
            // opening the web page.
            if (!IsRequiredDotNetVersionInstalled() && args[0] != "installstartup")
            {
                return retVal;
            }
            // Declared outside the switch so the stoptray finally block can still reach the
            // factory after its using block ends.
            ChannelFactory<ITray> trayServiceChannelFactory = null;
            switch (args[0])
            {
                // Because of file attributes from ProgramData folder as download folder (user requirement) proper user resolving is mandatory
                // otherwise we end up with UnauthorizedAccessException if setting inheritance can't be executed from admin
                case "resolve":
                    try
                    {
                        // A session id that does not parse leaves the result at -1. Any exception
                        // from the directory lookup or the service call is caught below and also
                        // leaves -1.
                        if (ulong.TryParse(args[1], out var sessionId))
                        {
                            var dir = Resolve.GetUsersDownloadDirectory();
                            using (var service = new DsaClient())
                            {
                                service.SetSessionDownloadDirectory(sessionId, dir);
                            }
                            Logging.TraceInformation($"ResolveDownloadDirectory: Set session download directory to {dir} for session {sessionId}", typeof(Program));
                            retVal = 0;
                        }
                        else
                        {
                            Logging.TraceError($"ResolveDownloadDirectory: Failed to parse {args[1]}", typeof(Program));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.TraceError($"ResolveDownloadDirectory: : Failed for {args[1]}: {ex}", typeof(Program));
                    }
                    break;
                case "install":
                    try
                    {
                        try
                        {
                            // We log the pid of this process to keep track of exit codes for restarts as admin (ACLs!)
                            Logging.TraceInformation($"Install: Process id is {Process.GetCurrentProcess().Id}", typeof(Program));
                        }
                        catch {}

                        // Both the session id and the record id must parse, otherwise only an
                        // error is logged and the result stays -1.
                        if (ulong.TryParse(args[1], out var sessionId))
                        {
                            if (int.TryParse(args[2], out var recordId))
                            {
                                // The elevated branch does the real work and returns
                                // Install.Start's exit code. The unelevated branch only relaunches
                                // and returns the new process id, not the outcome of the
                                // installation.
                                if (IsProcessRunningAsAdmin())
                                {
                                    Logging.TraceInformation("Install: running as admin", typeof(Program));
                                    // Started elevated (as the service's user where there are no sessions), this process is the elevated helper the service follows next
                                    Console.WriteLine(Process.GetCurrentProcess().Id);

                                    // Since admin permissions are needed for download and installation, we do it all in admin context
                                    var install = new Install();
                                    retVal = install.Start(sessionId, recordId);
                                }
                                else
                                {
                                    Logging.TraceInformation("Install: not running as admin", typeof(Program));

                                    // Only the verb and the two ids are forwarded to the elevated
                                    // process. A refused elevation or a failed start throws from
                                    // RestartAsAdmin and is logged by the catch below, leaving -1.
                                    retVal = RestartAsAdmin($"{args[0]} {args[1]} {args[2]}");
                                    Logging.TraceInformation($"Install: Restarted as administrator. New process id is {retVal}", typeof(Program));
                                }
                            }
                            else
                            {
                                Logging.TraceError($"Install: Failed to parse {args[2]}", typeof(Program));
                            }
                        }
                        else
                        {
                            Logging.TraceError($"Install: Failed to parse {args[1]}", typeof(Program));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown during installation, such as an unknown file type or
                        // an archive with nothing to install, end up here.
                        Logging.TraceError($"Install: Failed for {args[1]}, {args[2]} ({Process.GetCurrentProcess().Id}): {ex}", typeof(Program));
                    }
                    break;
                case "installstartup":
                    try
                    {
                        // The tray executable is looked up under the Program Files directory. If
                        // starting it throws, the catch logs the error and the result stays -1.
                        var dsaTrayPath = Path.Combine(ProgramFilesDir, "Intel\\Driver and Support Assistant", "DSATray.exe");
                        Process.Start(dsaTrayPath);
                        if (IsRequiredDotNetVersionInstalled())
                        {
                            Process.Start(GetDsaUrl());
                        }
                        retVal = 0;
                    }
                    catch (Exception ex)
                    {
                        Logging.TraceError($"InstallStartup: Failed: {ex}", typeof(Program));
                    }
                    break;
                case "stoptray":
                    try
                    {
                        // The client endpoint is built in code on a named-pipe binding with
                        // security mode None. Its contract, binding and address have to agree with
                        // the tray's host for Stop to reach it.
                        var endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(ITray)), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                        using (trayServiceChannelFactory = new ChannelFactory<ITray>(endpoint))
                        {
                            trayServiceChannelFactory.CreateChannel().Stop();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.TraceError("Failed to stop tray", ex, typeof(Program));
                    }
                    finally
                    {
                        //------------------------------------------
                        // There's not really a way to dispose correctly, so catch exceptions and exit consistently
                        // https://docs.microsoft.com/en-us/dotnet/framework/wcf/samples/client-proxy-cleanup
                        //------------------------------------------
                        if (trayServiceChannelFactory != null)
                        {
                            // The using block has normally closed the factory already. Close
                            // therefore runs only for a factory that is still open and not
                            // faulted, and Abort runs for one that is faulted or otherwise not
                            // closed.
                            if (trayServiceChannelFactory.State != CommunicationState.Faulted)
                            {
                                trayServiceChannelFactory.Close();
                            }

                            if (trayServiceChannelFactory.State != CommunicationState.Closed)
                            {
                                trayServiceChannelFactory.Abort();
                            }
                        }
                    }
                    break;
                case "restartflag":
                    try
                    {
                        // Open via browser also to visualize to user
                        Process.Start(IsProdBuild() ? Resources.Resources.DsaUrl : Resources.Resources.DsaBetaUrl);
                        retVal = 0;
                    }
                    catch (Exception ex)
                    {
                        Logging.TraceError($"Reboot: Failed: {ex}", typeof(Program));
                    }
                    break;
                default:
                    Logging.TraceWarning($"Invalid command {args[0]}", typeof(Program));
                    break;
            }

            Logging.TraceInformation($"Exiting with exit code {retVal}", typeof(Program));
            // Where there are no sessions the service reads the exit code (a process id for install) from the output: an exit code keeps 8 bits there
            Console.WriteLine(retVal);
            return retVal;
        }

        /// <summary>
        /// With UAC a filtered token does not count as Administrators, so this is true only for an
        /// elevated process.
        /// </summary>
        private static bool IsProcessRunningAsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Relaunches this same executable through the shell with the runas verb, which asks for
        /// elevation; the verb only applies when UseShellExecute is true. It returns the new
        /// process id, not that process's exit code, so the caller has to follow the new process
        /// itself.
        /// </summary>
        private static int RestartAsAdmin(string cmdLine)
        {
            // We need to start a new as administrator so that DSA can install drivers
            var proc = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Assembly.GetExecutingAssembly().CodeBase,
                Arguments = cmdLine,
                Verb = "runas"
            };

            Process process;
            try
            {
                process = Process.Start(proc);
            }
            catch (Win32Exception e)
            {
                // The code treats native error 1223 as the user declining the prompt and logs
                // that. It still rethrows, so the caller records the failure.
                if (e.NativeErrorCode == 1223)
                {
                    Logging.TraceInformation($"User refused elevation request.", typeof(Program));
                }

                throw;
            }

            // With shell execution, Process.Start returns null when no new process is started. In
            // that case the running processes whose names begin with DSA are logged as diagnostics
            // before the method throws.
            if (process == null)
            {
                foreach (var existingProc in Process.GetProcesses())
                {
                    if (existingProc.ProcessName.ToUpperInvariant().StartsWith("DSA"))
                    {
                        Logging.TraceInformation($"{existingProc.Id} {existingProc.ProcessName}", typeof(Program));
                    }
                }

                throw new Exception($"Failed to restart process ({proc.WorkingDirectory}, {proc.FileName}, {proc.Arguments})");
            }

            return process.Id;
        }

        /// <summary>
        /// Asks Common.GetDsaUrl for a page that matches the current culture and build type. If
        /// that lookup reports failure, it falls back to the beta URL for non-production builds and
        /// the production URL otherwise.
        /// </summary>
        public static string GetDsaUrl()
        {
            if (!Common.GetDsaUrl(CultureInfo.CurrentCulture, IsProdBuild(), out var retVal))
            {
                retVal = !IsProdBuild() ? Resources.Resources.DsaBetaUrl : Resources.Resources.DsaUrl;
            }
            return retVal;
        }
    }
}
