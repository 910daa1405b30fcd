/*
 * Finds OSIL processor-time counters, reads their samples from the database, groups them per day
 * and per counter, summarizes each group and writes one report file. Execute drives the whole path
 * with one data context. It passes the counter names to a CStateSummaries query, transforms the
 * result into groups and hands the groups to Analyze, which builds summaries and writes the
 * report. GetSummaryDuration feeds both the grouping and GetFilePrefix, which CStateReport uses to
 * name its file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DCA.DBAccessLayer.DbMainContext;
using Intel.DCA.DBAccessLayer;
using Intel.DCA.Common;
using System.IO.Compression;
using System.Collections.ObjectModel;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    /// <summary>
    /// Analyzer Task for Collection of Processor C State Data from OSIL.
    /// </summary>
    public class CStateAnalyzerTask : AnalyzerTask.AnalyzerTaskBase
    {
        public const string ID = "CStateAnalyzerTask";

        /// <summary>
        /// Constructor for C State Analyzer.
        /// </summary>
        /// <param name="dependencies">Dependencies</param>
        public CStateAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Both the summarizer in Execute and GetFilePrefix read this, so changing it switches
        /// grouping and report file name together.
        /// </summary>
        private static AnalyzerTask.SummaryDuration GetSummaryDuration()
        {
            //Using Daily Or Hourly Summaries.
            return AnalyzerTask.SummaryDuration.DAILY;
        }

        public static string GetFilePrefix()
        {
            var duration = GetSummaryDuration();
            switch (duration)
            {
                case AnalyzerTask.SummaryDuration.DAILY:
                    return "V8CState";
                case AnalyzerTask.SummaryDuration.HOURLY:
                    return "V8_1_CSTATE_HRLY";
                default:
                    // Only reached for an enum value other than DAILY or HOURLY.
                    throw new NotSupportedException("unknown duration specified: " + duration.ToString());
            }
        }

        /// <summary>
        /// Get Necessary Counter Names for C State Analysis.
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public string[] GetProcessorTimeCounterNames(DCADataContext db)
        {
            // Duplicates are dropped first, then a name must contain both substrings, matched
            // case-sensitively.
            var prfCounters =
                from i in DCADBHelper.GetInputNameIDsByInputLibraryName(db, "OSIL").Distinct()
                where i.Contains("PROCESSOR TIME") && i.Contains("OS:PROCESSOR")
                select i;

            return prfCounters.ToArray();
        }

        /// <summary>
        /// Enter point of task execution.
        /// </summary>
        /// <param name="options">Default options</param>
        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            using (var db = DCADBHelper.GetDCADataContext(false))
            {
                var processorTimeCounterNames = GetProcessorTimeCounterNames(db);
                // ExecuteDBQuery throws on an empty input array, so this logs and returns before
                // reaching it.
                if(processorTimeCounterNames == null || processorTimeCounterNames.Count() == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ANALYZER_ERROR, "No C State counter found.", "");
                    return;
                }
                   
                // Query, transform, analyze must run in this order, since Analyze consumes the
                // groups and writes the report.
                var analyzer = new CStateSummaries(GetSummaryDuration());
                var result = analyzer.ExecuteDBQuery(db, processorTimeCounterNames);
                if (result != null && result.DoubleData != null)
                {
                    var groupedResult = analyzer.Transform(result.DoubleData);
                    analyzer.Analyze(groupedResult);
                }
                else
                {
                    // A null result or missing DoubleData ends the task with nothing written.
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ANALYZER_ERROR, "No C state data to analyze", "");
                    return;
                }
            }
        }
    }
}
