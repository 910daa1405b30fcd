/*
 * Writes one delimited line per summary, taken from its Report method, into a UTF-8 file named
 * from a prefix. Only the rows are written; no header line is produced here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Intel.DCA.DBAccessLayer;
using Intel.DCA.Common;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class Report<TSummary> where TSummary : ISummaryReport
    {
        #region Properties
        /// <summary>
        /// File name preffix for the report.
        /// </summary>
        public string FilePrefix { get; protected set; }

        /// <summary>
        /// Represents collection of  Summaries e.g. C state summary results.
        /// </summary>
        public IEnumerable<TSummary> Summaries { get; private set; }
        #endregion

        #region Implementation
        public Report(string filePrefix, IEnumerable<TSummary> summaries)
        {
            Summaries = summaries;
            // A null, empty or whitespace prefix falls back to "V8".
            FilePrefix = string.IsNullOrWhiteSpace(filePrefix) ? "V8" : filePrefix;
        }
        #endregion

        /// <summary>
        /// Generate Report based on Summaries
        /// </summary>
        public virtual void GenerateReport()
        {
            // An empty collection only logs an error; the file is still opened below and
            // truncated, so it ends up empty.
            if (Summaries == null || Summaries.Count() == 0)
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Error, "No Available Memory Summary.  Nothing to report.");
            }
            // The false argument overwrites any existing file instead of appending to it.
            using (StreamWriter tw = new StreamWriter(DCADBHelper.GetReportFileName(FilePrefix), false, new UTF8Encoding()))
            {
                foreach (var summary in Summaries)
                {
                    tw.WriteLine(summary.Report());
                }
            }
        }
    }
}
