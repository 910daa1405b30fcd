namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    using AnalyzerTask;
    using DBAccessLayer;
    using DBAccessLayer.DbMainContext;
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Defines an abstract base class for analysis tasks that request counter 
    /// data from the DCA DB and then summarize over a date or date & hour interval.
    /// </summary>
    public abstract class DailyOrHourlySummariesBaseForCounter
    {
        /// <summary>
        /// Executes the DB counter query.
        /// </summary>
        /// <param name="db">The dabase context.  Must not be null.</param>
        /// <param name="input">The request input.  Must not be null or empty.</param>
        /// <returns>The counter query result.</returns>
        public virtual DCADBCounterQueryResult ExecuteDBCounterQuery
                                                    (
                                                        DCADataContext db,
                                                        string input
                                                    )
        {
            if (db == null)
            {
                throw new ArgumentNullException("db", "db is null.");
            }
            else if (String.IsNullOrWhiteSpace(input))
            {
                // Whitespace-only input is rejected as well as null or empty input.
                throw new ArgumentException("input is null or empty.", "input");
            }

            DCADBCounterQuery query = new DCADBCounterQuery(db, input);
            return query.ExecuteQuery();
        }

        /// <summary>
        /// Groups the specified data by the specified duration.
        /// If no duration is specified, defaults to date.
        /// </summary>
        /// <param name="data">The list of typed counter data marked for change tracking as an IQueryable</param>
        /// <param name="duration">The duration over which to group the data.  Defaults to date.</param>
        /// <returns>Data grouped by the specified duration</returns>
        public virtual IQueryable<IGrouping<DateTimeGroupByParam, ICOUNTERS_TIME_DATA<double?>>> Transform
                        (
                            IQueryable<ICOUNTERS_TIME_DATA<double?>> data,
                            SummaryDuration duration = SummaryDuration.Date
                        )
        {
            // Only data is checked here; duration has a default and is checked by the switch.
            if (data == null)
            {
                throw new ArgumentNullException("data", "data is null.");
            }

            switch (duration)
            {
                // Grouping is deferred; no data is read until the returned query is enumerated.
                case SummaryDuration.Date:
                    // Hour is pinned to 0 so every sample of one counter and calendar day maps to the
                    // same key, whatever its hour.
                    return data.GroupBy(k => new DateTimeGroupByParam()
                    {
                        Year = k.MEASUREMENT_TIME.Value.Year,
                        Month = k.MEASUREMENT_TIME.Value.Month,
                        Day = k.MEASUREMENT_TIME.Value.Day,
                        Hour = 0,
                        Input = k.ID_INPUT.ToString(),
                    });

                case SummaryDuration.Date_Hour:
                    // Hour comes from the timestamp, so samples of one counter at 10:05 and 10:55
                    // share one group and a sample at 11:00 starts the next.
                    return data.GroupBy(k => new DateTimeGroupByParam()
                    {
                        Year = k.MEASUREMENT_TIME.Value.Year,
                        Month = k.MEASUREMENT_TIME.Value.Month,
                        Day = k.MEASUREMENT_TIME.Value.Day,
                        Hour = k.MEASUREMENT_TIME.Value.Hour,
                        Input = k.ID_INPUT.ToString(),
                    });

                default:
                    // Reached for any other value, including an integer cast to SummaryDuration
                    // that names no member.
                    throw new InvalidOperationException("Not supproted Summary Duration: " + duration);
            }
        }

        /// <summary>
        /// Performs the summary of the specified grouped counter data per-day.
        /// </summary>
        /// <param name="groupedSamples">The list of counter data grouped into per-day intervals per computer.</param>
        public abstract void Analyze(IQueryable<IGrouping<DateTimeGroupByParam, ICOUNTERS_TIME_DATA<double?>>> groupedSamples);
    }
}
