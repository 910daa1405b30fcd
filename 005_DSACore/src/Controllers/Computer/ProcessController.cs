using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DSAUtility;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// Follows the processes of an install: the helper hands on to the elevated helper and that to
    /// the installer, each giving the next one's id as its exit code. Where there are no sessions
    /// (not Windows) an exit code keeps 8 bits only and a process can wait only for the processes it
    /// started itself: there a program hands on the ids as lines of its output, which the programs it
    /// starts share, so the output ends when the last of them has ended.
    /// </summary>
    public class ProcessController : LoggingBaseClass
    {
        private static readonly ProcessController _instance = new ProcessController();
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
        private readonly ConcurrentDictionary<int, BlockingCollection<int>> _handedOnIds = new ConcurrentDictionary<int, BlockingCollection<int>>();

        public static ProcessController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Waits for the process to end and returns its exit code; -1 when there is no such process
        /// or its exit code cannot be read. For a process followed on an output, the next id handed
        /// on there; -1 at the end of the output.
        /// </summary>
        public int WaitForProcess(int processId)
        {
            TraceMethodStart($"processId: {processId}");
            var exitCode = Common.ERROR_EXIT_CODE;
            if (_handedOnIds.TryGetValue(processId, out var handedOnIds))
            {
                if (handedOnIds.TryTake(out var handedOnId, Timeout.Infinite))
                {
                    exitCode = handedOnId;
                    _handedOnIds[handedOnId] = handedOnIds;
                }

                TraceMethodEnd($"{exitCode}");
                return exitCode;
            }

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
        /// Reads the ids that a process started where there are no sessions hands on (see above).
        /// </summary>
        internal void ReadHandedOnIds(Process process)
        {
            var handedOnIds = _handedOnIds[process.Id] = new BlockingCollection<int>();
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    handedOnIds.CompleteAdding();
                }
                else if (int.TryParse(e.Data, out var handedOnId))
                {
                    handedOnIds.Add(handedOnId);
                }
            };
            process.BeginOutputReadLine();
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
