using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DSAUtility;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// Follows the processes of an install: the helper hands on to the elevated helper and that to
    /// the installer, each giving the next one's id as its exit code.
    /// </summary>
    public class ProcessController : LoggingBaseClass
    {
        private static readonly ProcessController _instance = new ProcessController();
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        public static ProcessController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Waits for the process to end and returns its exit code; -1 when there is no such process
        /// or its exit code cannot be read.
        /// </summary>
        public int WaitForProcess(int processId)
        {
            TraceMethodStart($"processId: {processId}");
            var exitCode = Common.ERROR_EXIT_CODE;
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError($"Failed to wait for process {processId}", ex, GetType());
            }

            TraceMethodEnd($"{exitCode}");
            return exitCode;
        }

        /// <summary>
        /// Waits until no process started by this one runs any more (Win32_Process.ParentProcessId).
        /// </summary>
        public void WaitForChildProcesses(int processId)
        {
            TraceMethodStart($"processId: {processId}");
            var wmiSearch = new WmiSearchController();
            while (wmiSearch.ExecuteWmiQuery(@"root\CIMV2", $"SELECT ProcessId FROM Win32_Process WHERE ParentProcessId = {processId}", "ProcessId").Count > 0)
            {
                Thread.Sleep(PollInterval);
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Waits until no process runs a program from the directory or below it.
        /// </summary>
        public void WaitForDirectoryProcesses(string directory)
        {
            TraceMethodStart($"directory: {directory}");
            var fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            while (Process.GetProcesses().Any(process => IsRunFrom(process, fullDirectory)))
            {
                Thread.Sleep(PollInterval);
            }

            TraceMethodEnd();
        }

        private static bool IsRunFrom(Process process, string directory)
        {
            try
            {
                return process.MainModule?.FileName?.StartsWith(directory, StringComparison.OrdinalIgnoreCase) == true;
            }
            catch
            {
                // Processes of other users or that have ended cannot be read.
                return false;
            }
            finally
            {
                process.Dispose();
            }
        }
    }
}
