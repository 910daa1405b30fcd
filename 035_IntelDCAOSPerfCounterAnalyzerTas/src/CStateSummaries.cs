using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DCA.DBAccessLayer.DbMainContext;
using Intel.DCA.DBAccessLayer;
using Intel.DCA.Common;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    /// <summary>
    /// Builds one C state summary per group of processor time samples and writes them to one report
    /// file.
    /// </summary>
    public class CStateSummaries : DailyOrHourlySummariesBase
    {
        /// <summary>
        /// Representing collection of C state summaries
        /// </summary>
        public List<CStateSummary> Results { get; private set; }

        /// <summary>
        /// Default constructor that sets summary duration
        /// </summary>
        /// <param name="duration">Summary duration</param>
        public CStateSummaries(AnalyzerTask.SummaryDuration duration)
            : base(duration)
        {
        }

        /// <summary>
        /// Analyze grouped samples and generate reports
        /// </summary>
        /// <param name="groupedSamples">Grouped samples byte daily or hourly basis</param>
        public override void Analyze(IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> groupedSamples)
        {
            if (groupedSamples == null)
            {
                throw new ArgumentNullException("groupedSamples", "CStateSample is null.");
            }

            // One summary per group; groups come from Transform, so with DAILY each is one CPU
            // counter for one day.
            List<CStateSummary> summaries = new List<CStateSummary>();

            CStateSummary summary;
            foreach (var group in groupedSamples)
            {
                // The group key's Input is the counter description; its text after the last colon
                // becomes the CPU id.
                summary = new CStateSummary(GetCPUID(group.Key.Input), group.ToList(), Duration);
                summary.Summarize();
                summaries.Add(summary);
            }
            // Results is only set after every group has been summarized; a failure mid loop leaves
            // the previous value.
            Results = summaries;
            GenerateCStateReport(summaries);
        }

        /// <summary>
        /// Generate C state Reports for each PE/CE
        /// </summary>
        /// <param name="summaries">C state summary results</param>
        private void GenerateCStateReport(List<CStateSummary> summaries)
        {
            CStateReport report = new CStateReport(summaries);
            report.GenerateReport();
        }

        /// <summary>
        /// Get CPUID from CounterName
        /// </summary>
        /// <param name="counterName">PerfCounter CounterName</param>
        /// <returns>If no CPUID from CounterName, return string.Empty, otherwise actual cpu id. e.g. 0, 1, 2, 3, etc</returns>
        private string GetCPUID(string counterName)
        {
            if (string.IsNullOrWhiteSpace(counterName))
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Error, "CounterName is null or white spaces");
                return string.Empty;
            }
            // "X:Y:3" yields "3"; a name without a colon yields the whole name, and a trailing
            // colon yields empty.
            string cpuID = counterName.Split(':').LastOrDefault();
            if(string.IsNullOrWhiteSpace(cpuID))
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Error, "Cannot find CPU ID from counter name: " + counterName);
                return string.Empty;
            }
            return cpuID;
        }
    }
}
