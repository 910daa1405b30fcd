using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using DSACore.Controllers.Computer;

namespace DSACore.Interop
{
    /// <summary>
    /// Starts a program from the service in the session of the user at the console, with that
    /// user's token and environment (WTSQueryUserToken, CreateProcessAsUser). Where wtsapi32.dll
    /// does not exist (not Windows) there are no sessions: the program is started as this process's
    /// user.
    /// </summary>
    public static class ProcessExtensions
    {
        private const int CREATE_UNICODE_ENVIRONMENT = 0x400;
        private const int CREATE_NEW_CONSOLE = 0x10;
        private const int CREATE_NO_WINDOW = 0x08000000;
        private const int STARTF_USESHOWWINDOW = 0x1;
        private const short SW_HIDE = 0;
        private const short SW_SHOW = 5;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern int WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(int sessionId, out IntPtr token);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, int creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// True when a user is logged on at the console. Where wtsapi32.dll does not exist there are
        /// no sessions, and this process's user is the user programs are started as.
        /// </summary>
        public static bool ActiveUserSessionExists()
        {
            try
            {
                return WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out var token) && CloseHandle(token);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the id of the started process. cmdLine holds the arguments only.
        /// </summary>
        public static int StartProcessAsCurrentUser(this string appPath, string cmdLine = null, string workDir = null, bool visible = true)
        {
            IntPtr token;
            try
            {
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // A relative path is only found with this platform's separators, and a program that is
                // not marked executable (a .NET program) only by its full path
                appPath = Path.GetFullPath(appPath.Replace('\\', Path.DirectorySeparatorChar));
                var startInfo = new ProcessStartInfo(appPath, cmdLine ?? string.Empty)
                {
                    UseShellExecute = false,
                    WorkingDirectory = workDir ?? Path.GetDirectoryName(appPath),
                    CreateNoWindow = !visible,
                    RedirectStandardOutput = true
                };
                var process = Process.Start(startInfo);
                ProcessController.GetInstance().ReadHandedOnIds(process);
                return process.Id;
            }

            var environment = IntPtr.Zero;
            try
            {
                if (!CreateEnvironmentBlock(out environment, token, false))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                var startupInfo = new STARTUPINFO
                {
                    cb = Marshal.SizeOf(typeof(STARTUPINFO)),
                    lpDesktop = @"winsta0\default",
                    dwFlags = STARTF_USESHOWWINDOW,
                    wShowWindow = visible ? SW_SHOW : SW_HIDE
                };
                var flags = CREATE_UNICODE_ENVIRONMENT | (visible ? CREATE_NEW_CONSOLE : CREATE_NO_WINDOW);
                if (!CreateProcessAsUser(token, appPath, $"\"{appPath}\" {cmdLine}", IntPtr.Zero, IntPtr.Zero, false, flags, environment, workDir, ref startupInfo, out var processInformation))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                CloseHandle(processInformation.hThread);
                CloseHandle(processInformation.hProcess);
                return processInformation.dwProcessId;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }

                CloseHandle(token);
            }
        }
    }
}
