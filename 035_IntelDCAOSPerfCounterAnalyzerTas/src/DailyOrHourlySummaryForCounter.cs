namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    using DBAccessLayer;
    using DBAccessLayer.DbMainContext;
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///  Defines an abstract base class for classes that calculate summary statistics over a date interval.
    /// </summary>
    /// <typeparam name="TData">The type representing counter data.</typeparam>
    /// <typeparam name="TValue">The type of the summary value.</typeparam>
    public abstract class DailyOrHourlySummaryForCounter<TData, TValue>
                                    where TValue : IComparable<TValue>
    {
        /// <summary>
        /// Gets or sets the open time UTC.
        /// </summary>
        /// <value>
        /// The open time UTC.
        /// </value>
        public DateTime OpenTimeUTC { get; protected set; }

        /// <summary>
        /// Gets or sets the open time local.
        /// </summary>
        /// <value>
        /// The open time local.
        /// </value>
        public DateTime OpenTimeLocal { get; protected set; }

        /// <summary>
        /// Gets or sets the close time UTC.
        /// </summary>
        /// <value>
        /// The close time UTC.
        /// </value>
        public DateTime CloseTimeUTC { get; protected set; }

        /// <summary>
        /// Gets or sets the close time local.
        /// </summary>
        /// <value>
        /// The close time local.
        /// </value>
        public DateTime CloseTimeLocal { get; protected set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime Date { get; protected set; }

        /// <summary>
        /// Gets or sets the number of samples.
        /// </summary>
        /// <value>
        /// The number of samples.
        /// </value>
        public int SampleCount { get; protected set; }

        /// <summary>
        /// Gets or sets the histogram
        /// </summary>
        /// <value>
        /// The histogram.
        /// </value>
        public Histogram<TValue> SummaryHistogram { get; protected set; }

        /// <summary>
        /// Gets or sets the est of values for analysis.
        /// </summary>
        /// <value>
        /// The values for analysis.
        /// </value>
        public IEnumerable<TValue> Values { get; protected set; }

        /// <summary>
        /// Gets or sets the bins.
        /// </summary>
        /// <value>
        /// The bins.
        /// </value>
        public TValue[] Bins { get; protected set; }
    
        /// <summary>
        /// When overriden in derived classes, transforms an IEnumerable array of data 
        /// into a (possibly different) IEnumberable array of value for histogram analysis.
        /// </summary>
        /// <returns>The values for histogram analysis.</returns>
        protected abstract IEnumerable<TValue> GetValuesForAnalysis();

        /// <summary>
        /// Gets the average value over the interval.
        /// </summary>
        /// <returns>The average value over the interval.</returns>
        protected abstract TValue Average();

        /// <summary>
        /// Gets the sum over the interval.
        /// </summary>
        /// <returns>The sum over the interval.</returns>
        protected abstract TValue Sum();

        /// <summary>
        /// Gets the data.
        /// </summary>
        protected IEnumerable<ICOUNTERS_TIME_DATA<TData>> data = null;

        /// <summary>
        /// Gets the report headers.
        /// </summary>
        private string[] reportHeaders = new string[]
        {
            "guid",
            "interval_start_utc",
            "interval_end_utc",
            "interval_local_start",
            "interval_local_end",
            "dt",
            "sample_count",
        };

        /// <summary>
        /// The logger
        /// </summary>
        public static SvcLogger Logger = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DailyOrHourlySummaryForCounter{TData, TValue}"/> class.
        /// </summary>
        /// <param name="data">The data.  Must not be null.</param>
        /// <param name="bins">The bins.  Must not be null.</param>
        public DailyOrHourlySummaryForCounter(IEnumerable<ICOUNTERS_TIME_DATA<TData>> data, TValue[] bins)
        {
            this.data = data;

            if (data == null)
            {
                // A null data leaves Values null, and Summarize then returns before anything reads
                // it.
                this.Values = null;
            }
            else
            {
                // GetValuesForAnalysis runs from this base constructor, before the derived
                // constructor body, so an override may rely on this.data but not on fields the
                // derived class sets itself.
                this.Values = this.GetValuesForAnalysis();
            }

            // Bins are stored after Values is built, so GetValuesForAnalysis cannot see them.
            this.Bins = bins;
        }

        /// <summary>
        /// Calculates the summary statistics based on the counter value set.
        /// </summary>
        public virtual void Summarize()
        {
            // Drop events when no data or no bins.
            if (this.data == null ||
                this.data.Count() == 0)
            {
                // On either early return the time properties, SampleCount and SummaryHistogram
                // keep their earlier values, which are the defaults on a fresh instance, and
                // Report still writes a line from them.
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.WARNING, "DailyOrHourlySummary.Summarize: No data.");
                return;
            }
            else if (this.Bins == null || this.Bins.Count() == 0)
            {
                // Bins are checked only after data, so an empty data set logs the no-data warning
                // even when bins are missing as well.
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.WARNING, "DailyOrHourlySummary.Summarize: No bins");
                return;
            }

            // Set bookkeeping time values.
            this.OpenTimeLocal = this.data.First().MEASUREMENT_TIME.Value;
            // First and Last set the interval bounds, so data is taken to be ordered by
            // MEASUREMENT_TIME; input out of order gives bounds that are not the earliest and
            // latest samples.
            this.CloseTimeLocal = this.data.Last().MEASUREMENT_TIME.Value;
            // ToUniversalTime treats a time of unspecified kind as local: with the machine at
            // UTC-8, a local 09:00 becomes 17:00 UTC. A time already of UTC kind is left as is.
            this.OpenTimeUTC = this.OpenTimeLocal.ToUniversalTime();
            this.CloseTimeUTC = this.CloseTimeLocal.ToUniversalTime();
            // This is the local calendar day of the first sample, so every hour group of one day
            // gets the same Date.
            this.Date = this.OpenTimeLocal.Date;

            // Store the sample count.
            this.SampleCount = this.data.Count();

            // Using the bins that were passed in and the derived type's choice of how to convert
            // data samples into a vector of values, apply a histogram.
            this.SummaryHistogram = new Histogram<TValue>(this.Values, this.Bins);
        }

        /// <summary>
        /// Gets the report headers.
        /// The delimeted characters are specified in DCADBHelper.Delimeter property.
        /// </summary>
        /// <returns>The report headers.</returns>
        public virtual string ReportHeaders()
        {
            return string.Join(DCADBHelper.Delimeter, this.reportHeaders);
        }

        /// <summary>
        /// Reports the statistics.
        /// The delimeted characters are specified in DCADBHelper.Delimeter property.
        /// </summary>
        /// <returns>The statistics report.</returns>
        public virtual string Report()
        {
            // Values follow reportHeaders one for one: guid, UTC start and end, local start and
            // end, date, count. A derived class that extends ReportHeaders must extend Report in
            // the same order.
            return String.Join(DCADBHelper.Delimeter,
                DCADBHelper.DCAGuid,
                CommonHelper.ToDCAReportString(this.OpenTimeUTC),
                CommonHelper.ToDCAReportString(this.CloseTimeUTC),
                CommonHelper.ToDCAReportString(this.OpenTimeLocal),
                CommonHelper.ToDCAReportString(this.CloseTimeLocal),
                CommonHelper.ToDCAReportString(this.Date),
                this.SampleCount);
        }

        /// <summary>
        /// Gets the minimum.
        /// It is the minimum value in the values in derived classes.
        /// </summary>
        /// <returns>The minimum value in the values in derived classes</returns>
        protected virtual TValue Min()
        {
            // Min throws when Values is null; on an empty sequence it throws for non-nullable
            // value types and returns null otherwise. Max behaves the same way.
            return this.Values.Min();
        }

        /// <summary>
        /// Gets the maximum.
        /// It is the maximum value in the values in derived classes.
        /// </summary>
        /// <returns>The maximum value in the values in derived classes</returns>
        protected virtual TValue Max()
        {
            return this.Values.Max();
        }
    }
}
