/*
 * Declares `SummaryDuration`, whose six names map to two values, and `SqlAggregatorTask`.
 * `SqlAggregatorTask.Execute` returns on null options and otherwise only stores the options'
 * logger in its field.
 */
using System.Collections.Generic;

using Intel.DCA.Common;
using System.Security.Cryptography;
using static Intel.DCA.Common.CommonHelper;

namespace AnalyzerTask
{
    // Callers spell the two durations in several ways; each spelling is a name of the same value.
    public enum SummaryDuration
    {
        /// <summary>
        /// `Daily` is 0 and `Hourly` is 1. Each alias below compares equal to one of them.
        /// </summary>
        Daily, Hourly,
        DAILY = Daily, HOURLY = Hourly,
        Date = Daily, Date_Hour = Hourly
    }

    public class SqlAggregatorTask : AnalyzerTaskBase
    {
        public const string ID = "SqlAggregatorTask";

        private const string new_merged_filename = "idc_database.sqlite";

        private const int numDays = 2;

        private const bool useLocaltime = true;
        private SvcLogger logger;

        public SqlAggregatorTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) 
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            if (options == null)
            {
                return;
            }

            logger = options.Logger;
        }
    }
}
