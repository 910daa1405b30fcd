using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Analyzer
{
    /// <summary>
    /// The process list of an interval: per program (main module), its runs and the resources
    /// its processes used over all sample files, with its time in the foreground.
    /// </summary>
    internal class ProcessSmryMgr
    {
        /// <summary>
        /// Columns of the process statistics, in the order of procStats.
        /// </summary>
        private static readonly string[] statNames = { "IORead", "IOWrite", "IOOther", "KernelSeconds", "UserSeconds",
            "PageFaults", "HardPageFaults", "DiskIORead", "DiskIOWrite", "TcpIpSend", "TcpIpReceive", "UdpIpSend",
            "UdpIpReceive", "WorkSetSize", "PeakWorkSetSize" };

        private class ProcessSummary
        {
            internal string Name;
            internal string FileName;
            internal string Version;
            internal DateTime FirstStart = DateTime.MaxValue;
            /// <summary>
            /// Start times of the runs; a run seen in several files counts once.
            /// </summary>
            internal HashSet<long> Runs = new HashSet<long>();
            internal ulong[] Stats = new ulong[(int)procStats.statN_V7];
        }

        /// <summary>
        /// Keyed by the lower-case file name of the main module.
        /// </summary>
        private SortedDictionary<string, ProcessSummary> summaries = new SortedDictionary<string, ProcessSummary>();

        /// <summary>
        /// Adds the processes of one file; the idle process and dummy entries are left out.
        /// </summary>
        internal void incorporateASampleFile(smgr sfile)
        {
            foreach (procinfo_t proc in sfile.Procs)
            {
                if ((proc.flags & (procBits.bitIdleProc | procBits.bitDummyProc)) != 0)
                    continue;
                modinfo_t mod = sfile.Modules[proc.main_module];
                string key = mod.filename.ToLowerInvariant();
                ProcessSummary summary;
                if (!summaries.TryGetValue(key, out summary))
                {
                    summary = new ProcessSummary();
                    summary.Name = mod.modname;
                    summary.FileName = mod.filename;
                    summary.Version = utils.cvtversion(mod.version.dwFileVersionMS, mod.version.dwFileVersionLS);
                    summaries.Add(key, summary);
                }
                summary.Runs.Add(proc.starttime);
                if (proc.starttime != 0 && DateTime.FromFileTime(proc.starttime) < summary.FirstStart)
                    summary.FirstStart = DateTime.FromFileTime(proc.starttime);
                for (int i = 0; i < proc.stats.Length; i++)
                {
                    // Working set sizes are levels, not counts: the highest is kept.
                    if (i >= (int)procStats.statProcWorkSetSize)
                        summary.Stats[i] = Math.Max(summary.Stats[i], proc.stats[i]);
                    else
                        summary.Stats[i] += proc.stats[i];
                }
            }
        }

        /// <summary>
        /// Writes PLIST&lt;FileBaseName&gt;&lt;time&gt;.plist into the upload folder of dir: a TDT
        /// header and one row per program, kernel and user time in seconds.
        /// </summary>
        internal void saveProcessSummary(string dir, Interval.dtSysInfo sysInfo, FgndTimeTdtReader.FgndReports fgndReports, Interval.dtConfigInfo cfg)
        {
            string fileName = "PLIST" + cfg.FileBaseName + DateTime.Now.ToString("yyyyMMddHHmmss") + ".plist";
            using (StreamWriter sw = new StreamWriter(DtScpWifiConfigSetup.UploadPath(dir, fileName), false, Encoding.UTF8))
            {
                sw.WriteLine("[VersionDate]");
                sw.WriteLine(cfg.VersionDate.ToString(Interval.AnalyzerStandardDateTimeFormat));
                sw.WriteLine("[Header]");
                sw.WriteLine("Num,Model");
                sw.WriteLine(sysInfo.SerialNum + "," + sysInfo.Model);
                sw.WriteLine("[ProcessList]");
                sw.WriteLine("Name,FileName,Version,FirstStart,Runs," + string.Join(",", statNames) + ",ForegroundSeconds");
                foreach (ProcessSummary summary in summaries.Values)
                {
                    StringBuilder row = new StringBuilder();
                    row.Append(summary.Name).Append(',').Append(summary.FileName).Append(',').Append(summary.Version).Append(',');
                    if (summary.FirstStart != DateTime.MaxValue)
                        row.Append(summary.FirstStart.ToString(Interval.AnalyzerStandardDateTimeFormat));
                    row.Append(',').Append(summary.Runs.Count);
                    for (int i = 0; i < summary.Stats.Length; i++)
                    {
                        if (i == (int)procStats.statProcKernel || i == (int)procStats.statProcUser)
                            row.Append(',').Append(summary.Stats[i] * 1e-07);
                        else
                            row.Append(',').Append(summary.Stats[i]);
                    }
                    double foreground = 0.0;
                    if (fgndReports.times != null)
                        fgndReports.times.exe_Dict.TryGetValue(summary.Name.ToLowerInvariant(), out foreground);
                    row.Append(',').Append(foreground);
                    sw.WriteLine(row.ToString());
                }
            }
        }
    }
}
