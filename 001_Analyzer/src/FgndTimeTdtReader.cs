using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// Reads the foreground times that the users' collectors write into the userlogs folder
    /// (fgnd*.td5). A row is "executable,seconds in the foreground"; other lines, such as TDT section
    /// headers, are skipped.
    /// </summary>
    internal class FgndTimeTdtReader
    {
        internal class FgndTimes
        {
            /// <summary>
            /// Lower-case executable name and its seconds in the foreground.
            /// </summary>
            internal Dictionary<string, double> exe_Dict = new Dictionary<string, double>();
        }

        internal class FgndReports
        {
            /// <summary>
            /// Null while no foreground row was read.
            /// </summary>
            internal FgndTimes times;
        }

        /// <summary>
        /// Sums the seconds per executable over all files of FindFgndFiles.
        /// </summary>
        internal FgndReports ReadFile(Interval.dtConfigInfo cfg)
        {
            FgndReports reports = new FgndReports();
            DirectoryInfo dir = new DirectoryInfo(cfg.DirName + DtScpWifiConfigSetup.USERLOGS_DIR);
            if (!dir.Exists || string.IsNullOrEmpty(cfg.FindFgndFiles))
                return reports;
            foreach (FileInfo file in dir.GetFiles(cfg.FindFgndFiles))
            {
                try
                {
                    foreach (string line in File.ReadAllLines(file.FullName))
                    {
                        string[] fields = line.Split(',');
                        double seconds;
                        if (fields.Length != 2 || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                            continue;
                        if (reports.times == null)
                            reports.times = new FgndTimes();
                        string exe = fields[0].Trim().ToLowerInvariant();
                        double sum;
                        reports.times.exe_Dict.TryGetValue(exe, out sum);
                        reports.times.exe_Dict[exe] = sum + seconds;
                    }
                }
                catch (Exception e)
                {
                    globalData.addmsg("Warning: Could not read foreground file " + file.FullName + ": " + e.Message);
                }
            }
            return reports;
        }
    }
}
