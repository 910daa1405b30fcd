/*
 * Collects facts about the machine and the user once, in the static constructor that runs on first
 * use of sysinfo. These are the table of known executables from apptable.csv beside analyzer.dll,
 * the current user's SID and name, and the processor count and names from the registry. The rest
 * of the analyzer then reads them as static fields.
 */
using System;
using Microsoft.Win32;
using System.Security.Principal;
using System.Collections.Generic;

using System.IO;

namespace Analyzer
{
    static class sysinfo
    {
        /// <summary>
        /// Number of subkeys under the CentralProcessor registry key, or 0 if that key cannot be
        /// opened.
        /// </summary>
        internal static int ncores;
        internal static string[] processors;
        /// <summary>
        /// Stays null where the platform has no SIDs.
        /// </summary>
        internal static SecurityIdentifier sid;
        internal static string username;
        // key: executable name, value: procTableEntry.

        internal static Dictionary<string, procTableEntry> procTable;

        /// <summary>
        /// Each line is exe,class[,yes]: bg maps to processSystem, fg to processApplication and
        /// anything else to processUnknown, and a third field of yes sets stop_aggregation. Names
        /// are lowercased and the first entry for a name wins. The table stays empty if the file is
        /// missing; a line with no comma throws at strval[1], which stops reading but keeps the
        /// lines already read.
        /// </summary>
        static void readProcTable(string filename)
        {
            procTable = new Dictionary<string, procTableEntry>();
            if (!File.Exists(filename))
            {
                globalData.addmsg("Warning: Application table " + filename + " does not exist.");
                return;
            }
            try
            {
                StreamReader sr = new StreamReader(filename);
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    string[] strval = line.Split(',');
                    procTableEntry pte;
                    pte.exename = strval[0].ToLowerInvariant();
                    if (strval[1].Equals("bg", StringComparison.InvariantCultureIgnoreCase))
                        pte.type = processType.processSystem;
                    else if (strval[1].Equals("fg", StringComparison.InvariantCultureIgnoreCase))
                        pte.type = processType.processApplication;
                    else
                        pte.type = processType.processUnknown;
                    pte.stop_aggregation = false;
                    if (strval.Length > 2)
                    {
                        if (strval[2].Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                            pte.stop_aggregation = true;
                    }
                    if(!procTable.ContainsKey(pte.exename))
                        procTable.Add(pte.exename, pte);
                }
            }
            catch (Exception exc)
            {
                globalData.addmsg("Warning: Could not read Application table " + filename + ": Exception " + exc.ToString());
            }
        }

        /// <summary>
        /// Falls back to the current directory for apptable.csv when analyzer.dll is not among the
        /// process modules.
        /// </summary>
        static sysinfo()
        {

            // NOTE: We don't use the WMI calls to avoid spurious CPU spikes.

            RegistryKey hklm = Registry.LocalMachine;
            RegistryKey hkprc;

            WindowsIdentity currentUser = WindowsIdentity.GetCurrent();

            string analyzerDirectory = null;
            System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
            foreach (System.Diagnostics.ProcessModule m in process.Modules)
            {
                if (m.ModuleName.ToLowerInvariant().Equals("analyzer.dll"))
                {
                    // Mono names its own executable as the file of every managed module, so the
                    // path is taken from the assembly.
                    analyzerDirectory = typeof(sysinfo).Assembly.Location;
                    break;
                }
            }
            int lastslash;
            if (analyzerDirectory != null)
            {
                // Cuts the file name off the assembly path, e.g. /opt/app/analyzer.dll becomes
                // /opt/app.
                lastslash = analyzerDirectory.LastIndexOf(Path.DirectorySeparatorChar);
                analyzerDirectory = analyzerDirectory.Substring(0, lastslash);
            }
            else
                analyzerDirectory = ".";
            readProcTable(analyzerDirectory + "\\apptable.csv");

            // We want to identify the user who ran this process. Mono has no SIDs (User throws
            // there), so sid then stays null.
            try
            {
                sid = currentUser.User;
            }
            catch (NotImplementedException)
            {
            }
            username = currentUser.Name;

            // We need to find out how many cores and the type of processor.
            hkprc = hklm.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor");

            if (hkprc != null)
            {
                // The number of cores is the number of subkeys.
                ncores = hkprc.SubKeyCount;
                processors = new string[ncores];
                // Subkeys are opened by the names 0 to ncores-1; a missing ProcessorNameString
                // value reads as NONE.
                for (int i = 0; i < ncores; i++)
                {
                    RegistryKey hkcore = hkprc.OpenSubKey(i.ToString());
                    processors[i] = (string)hkcore.GetValue("ProcessorNameString", "NONE");
                }
            }
            else
                ncores = 0;
        }
    }
}
