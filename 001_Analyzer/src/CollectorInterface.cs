using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace Analyzer
{
    /// <summary>
    /// Reads the registry key of the ESRV collector service (SYSTEM\CurrentControlSet\Services\
    /// &lt;globalData.EsrvRegistryKey&gt;): its command line (ImagePath) names the collector's
    /// program and the port it listens on; numeric subkeys are the ports of the users' collectors.
    /// </summary>
    internal class EsrvRegistryReader
    {
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        private string imagePath = "";

        internal EsrvRegistryReader()
        {
            using (RegistryKey service = OpenServiceKey())
            {
                if (service != null)
                    imagePath = service.GetValue("ImagePath") as string ?? "";
            }
        }

        internal static RegistryKey OpenServiceKey()
        {
            if (string.IsNullOrEmpty(globalData.EsrvRegistryKey))
                return null;
            return Registry.LocalMachine.OpenSubKey(ServicesKey + globalData.EsrvRegistryKey);
        }

        /// <summary>
        /// The program of the service's command line, quoted or up to the first blank.
        /// </summary>
        internal string ExtractProgram()
        {
            Match m = Regex.Match(imagePath, "^\\s*(\"([^\"]*)\"|\\S+)");
            return m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value;
        }

        /// <summary>
        /// The value of --port in the service's command line, or "".
        /// </summary>
        internal string ExtractPort()
        {
            Match m = Regex.Match(imagePath, @"--port\s+(\d+)");
            return m.Success ? m.Groups[1].Value : "";
        }
    }

    /// <summary>
    /// One request to the collector: its arguments, the exit code of the last command (-1 while
    /// none ran), the ports asked and the file masks to wait for.
    /// </summary>
    internal class CollectorStatusObject
    {
        internal EsrvRegistryReader reader;
        internal string cmdArgs = "";
        internal int exitCode = -1;
        internal List<string> ports = new List<string>();
        internal List<string> fileTypes = new List<string>();

        internal CollectorStatusObject(EsrvRegistryReader er)
        {
            reader = er;
        }
    }

    /// <summary>
    /// Sends device-control commands (e.g. SUMMARIZE) to the running ESRV collector by starting its
    /// program with the command's arguments, and waits for the files it then writes.
    /// </summary>
    internal class CollectorInterface
    {
        private const int CommandTimeoutMs = 60000;
        private const int FilesTimeoutMs = 60000;

        /// <summary>
        /// True when the collector's program took the command (exit code 0).
        /// </summary>
        internal bool RequestESRVCommand(ref CollectorStatusObject cso)
        {
            cso.exitCode = -1;
            string program = cso.reader.ExtractProgram();
            if (program.Length == 0)
                return false;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(program, cso.cmdArgs);
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                using (Process p = Process.Start(psi))
                {
                    if (p.WaitForExit(CommandTimeoutMs))
                        cso.exitCode = p.ExitCode;
                }
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Could not start " + program + ": " + e.Message);
            }
            return cso.exitCode == 0;
        }

        /// <summary>
        /// The ports of the users' collectors: the numeric subkeys of the service's key.
        /// </summary>
        internal List<string> GetRegistrySubKeys()
        {
            List<string> ports = new List<string>();
            using (RegistryKey service = EsrvRegistryReader.OpenServiceKey())
            {
                if (service != null)
                {
                    foreach (string name in service.GetSubKeyNames())
                    {
                        int port;
                        if (int.TryParse(name, out port))
                            ports.Add(name);
                    }
                }
            }
            return ports;
        }

        /// <summary>
        /// Waits until dir holds a file of every mask of cso.fileTypes. Only a collector that took
        /// the command writes them, so without one the wait ends at once.
        /// </summary>
        internal bool WaitForProcessFiles(string dir, CollectorStatusObject cso)
        {
            if (cso.exitCode != 0)
                return false;
            for (int waited = 0; ; waited += 1000)
            {
                bool all = Directory.Exists(dir);
                foreach (string mask in cso.fileTypes)
                    all = all && Directory.GetFiles(dir, mask).Length > 0;
                if (all)
                    return true;
                if (waited >= FilesTimeoutMs)
                    return false;
                Thread.Sleep(1000);
            }
        }
    }
}
