using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DCA.DBAccessLayer;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    /// <summary>
    /// This Summaries property hides the base one and is never assigned here, so it stays null; the
    /// base GenerateReport uses the base property.
    /// </summary>
    public class AvailableMemoryReport : Report<AvailableMemorySummary>
    {
        /// <summary>
        /// Memory summaries ie daily/hourly summaries of memory usage
        /// </summary>
        public IEnumerable<AvailableMemorySummary> Summaries { get; private set; }

        /// <summary>
        /// Constructs a memory report with memory summaries
        /// </summary>
        /// <param name="summaries">Memory summaries ie daily/hourly summaries of memory usage</param>
        public AvailableMemoryReport(IEnumerable<AvailableMemorySummary> summaries)
            : base(MemorySampleAnalyzerTask.GetFilePrefix(), summaries)
        {
        }
    }

    /// <summary>
    /// Summaries of Availalbe Memory. i.e. Daily Or Hourly Summaries
    /// </summary>
    public class AvailableMemorySummaries : DailyOrHourlySummariesBase
    {
        /// <summary>
        /// Availabled Memory Daily or Hourly Summaries
        /// </summary>
        /// <param name="duration">Summary duration</param>
        public AvailableMemorySummaries(AnalyzerTask.SummaryDuration duration) : base(duration)
        {
        }

        /// <summary>
        /// Analyze memory sample data based on summary type
        /// </summary>
        /// <param name="groupedSamples"></param>
        public override void Analyze(IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> groupedSamples)
        {
            if (groupedSamples == null) throw new ArgumentNullException("groupedSamples", "AvailableMemorySample is null.");

            //Get Total Physical Memory in MB
            ulong totalPhysicalMemMB = MemoryHelper.GetPhysicalMemorySize(MemoryHelper.MemSizeUnit.MBytes);

            //summaries: Daily or Hourly Memory Summaries
            var summaries = new List<AvailableMemorySummary>();

            //Navigate gropued result, execute analysis for each group and generate summary.
            AvailableMemorySummary summary;
            foreach (var group in groupedSamples)
            {
                // Each group is materialized with ToList so the summary can enumerate it
                // repeatedly without requerying.
                summary = new AvailableMemorySummary(totalPhysicalMemMB, group.ToList(), Duration);
                summary.Summarize();
                summaries.Add(summary);
            }

            //Generate memory analyis report.
            GenerateAvailableMemoryReport(summaries);
        }

        /// <summary>
        /// Generates Available Memory Summmaries Report
        /// </summary>
        /// <param name="summaries"></param>
        public void GenerateAvailableMemoryReport(IEnumerable<AvailableMemorySummary> summaries)
        {
            AvailableMemoryReport report = new AvailableMemoryReport(summaries);
            report.GenerateReport();
        }
    }
}
