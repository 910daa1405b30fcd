using System;
using System.Linq;
using Intel.DCA.DBAccessLayer.DbMainContext;
using Intel.DCA.DBAccessLayer;
using System.Linq.Expressions;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    /// <summary>
    /// Base for building daily or hourly groupings of samples; Duration picks the grouping key and
    /// is fixed at construction by subclasses.
    /// </summary>
    public abstract class DailyOrHourlySummariesBase
    {
        /// <summary>
        /// Summary Duration either SummaryDuration.DAILY or SummaryDuration.HOURLY
        /// </summary>
        public AnalyzerTask.SummaryDuration Duration { get; protected set; }

        /// <summary>
        /// Type Specific Analysis of Data.
        /// </summary>
        /// <param name="groupedSamples"></param>
        public abstract void Analyze(IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> groupedSamples);

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="summaryDuration"></param>
        public DailyOrHourlySummariesBase(AnalyzerTask.SummaryDuration summaryDuration)
        {
            Duration = summaryDuration;
        }

        /// <summary>
        /// Execute Database Query.  Select all perfcounter.data based on inputs(counternames), resulting in a list of perfcounter.data objects.
        /// </summary>
        /// <param name="db">DCADataContext object representing database connection</param>
        /// <param name="inputs">string array of input names</param>
        /// <returns>DCADBQueryResult object holds the data</returns>
        public virtual DCADBQueryResult ExecuteDBQuery(DCADataContext db, string[] inputs)
        {
            if (db == null) throw new ArgumentNullException("db", "db is null.");
            // The thrown parameter name reads "input" while the argument is named inputs; callers
            // matching on ParamName must use the string as written.
            if (inputs == null || inputs.Count() == 0) throw new ArgumentException("inputs is null or empty.", "input");
            var cpuQuery = new DCADBQuery(db, inputs);
            return cpuQuery.ExecuteQuery();
        }

        /// <summary>
        /// Transform and group the data for analysis.
        /// </summary>
        /// <param name="data">IQueryable<type>Data object</param>  
        /// <returns>Grouped arranged based on format in DateTimeGroupByParam</returns>
        public virtual IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> Transform(IQueryable<Data<double?>> data)
        {
            if (data == null) throw new ArgumentNullException("data", "data is null.");
            // Stays null only if no case assigns it, and the default case throws, so a non-null
            // query is always returned.
            var selectiveGroup = null as IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>>;
            switch (Duration)
            {
                case AnalyzerTask.SummaryDuration.DAILY:
                    // Hour is pinned to 0 so every sample of one calendar day and one counter
                    // lands in one group.
                    selectiveGroup = data.GroupBy(k => new DateTimeGroupByParam
                    {
                        Year = k.MeasurementTime.Year,
                        Month = k.MeasurementTime.Month,
                        Day = k.MeasurementTime.Day,
                        Hour = 0,
                        Input = k.Description
                    });
                    break;
                case AnalyzerTask.SummaryDuration.HOURLY:
                    // Each group covers one clock hour of one counter, so a day yields up to 24
                    // groups per counter.
                    selectiveGroup = data.GroupBy(k => new DateTimeGroupByParam
                    {
                        Year = k.MeasurementTime.Year,
                        Month = k.MeasurementTime.Month,
                        Day = k.MeasurementTime.Day,
                        Hour = k.MeasurementTime.Hour,
                        Input = k.Description
                    });
                    break;
                default:
                    // Any duration other than DAILY or HOURLY is rejected here, before the query
                    // is enumerated.
                    throw new InvalidOperationException("Not supproted Summary Duration: " + Duration.ToString());
            }
            return selectiveGroup;
        }
    }
}
