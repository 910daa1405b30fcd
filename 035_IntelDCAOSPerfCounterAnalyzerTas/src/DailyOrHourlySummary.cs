/*
 * Abstract base for the summary of one group of samples: it keeps the raw rows, lets a subclass
 * pick the values to analyze, and derives open and close times, a date and a histogram. The
 * constructor stores the data and calls GetValuesForAnalysis; Summarize must then run before
 * Report, or the times stay at their defaults and SummaryHistogram stays null. ReportHeaders and
 * Report emit matching delimited columns that subclasses extend by appending their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DCA.Common;
using Intel.DCA.DBAccessLayer;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public abstract class DailyOrHourlySummary<TData, TValue> where TValue : IComparable<TValue>
    {
        public static SvcLogger Logger = null;

        #region Properties

        public DateTime OpenTimeUTC { get; protected set; }
        public DateTime OpenTimeLocal { get; protected set; }
        public DateTime CloseTimeUTC { get; protected set; }
        public DateTime CloseTimeLocal { get; protected set; }
        public DateTime Date { get; protected set; }
        public int SampleCount { get; protected set; }
        public Histogram<TValue> SummaryHistogram { get; protected set; }
        public Frequency<TValue> FrequencyHistogram { get; protected set; }
        public IEnumerable<TValue> Values { get; protected set; }
        public TValue[] Bins { get; protected set; }
        public AnalyzerTask.SummaryDuration SummaryDuration { get; protected set; }

        #endregion

        #region Implementations

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        /// <param name="summaryDuration"></param>
        /// <param name="bins"></param>
        public DailyOrHourlySummary(IEnumerable<Data<TData>> data, AnalyzerTask.SummaryDuration summaryDuration, TValue[] bins)
        {
            // The field is set before GetValuesForAnalysis is called, because overrides read it.
            // That virtual call runs before the derived constructor body, so an override can rely
            // only on data.
            this.data = data;
            if (data == null) { Values = null; }
            else { Values = GetValuesForAnalysis(); }
            SummaryDuration = summaryDuration;
            // May be null here; a derived constructor can replace it, as CStateSummary does with
            // its default bins.
            Bins = bins;
        }

        /// <summary>
        /// Implementer specifies what values are used for analysis.
        /// </summary>
        /// <returns>Enumerable list of values</returns>
        protected abstract IEnumerable<TValue> GetValuesForAnalysis();

        /// <summary>
        /// Implementer specifies what the defines the Date
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        protected virtual DateTime SetDate(AnalyzerTask.SummaryDuration duration)
        {
            // Reads OpenTimeLocal, so this only gives a real value after SummarizeHeader has set
            // it. Example: local 14:37 on a day gives that day at 14:00 for HOURLY and at midnight
            // for DAILY.
            var time = OpenTimeLocal;
            switch (duration)
            {
                case AnalyzerTask.SummaryDuration.DAILY:
                    return time.Date;
                case AnalyzerTask.SummaryDuration.HOURLY:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
                default:
                    throw new NotSupportedException("Not supported Duration: " + duration.ToString());
            }
        }

        /// <summary>
        /// Summarize header of summary
        /// </summary>
        public virtual void SummarizeHeader()
        {
            // Open and close are the first and last rows in sequence order, not the earliest and
            // latest times, so the data must already be in time order. ToUniversalTime treats an
            // Unspecified kind as local time.
            OpenTimeLocal = data.First().MeasurementTime;
            CloseTimeLocal = data.Last().MeasurementTime;
            OpenTimeUTC = OpenTimeLocal.ToUniversalTime();
            CloseTimeUTC = CloseTimeLocal.ToUniversalTime();
            Date = SetDate(SummaryDuration);
            // Enumerates data again.
            SampleCount = data.Count();
        }

        protected abstract TValue Average();

        protected virtual TValue Min() {
            return Values.Min();
        }

        protected virtual TValue Max() {
            return Values.Max();
        }

        protected abstract TValue Sum();

        /// <summary>
        /// Summarize header and histogram of the samples
        /// </summary>
        public virtual void Summarize()
        {
            // On empty data or missing bins, this logs a warning and returns, leaving the header
            // fields at default values and SummaryHistogram null.
            if (data == null || data.Count() == 0)
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Warning, "DailyOrHourlySummary.Summarize: No data.");
                return;
            }

            if (Bins == null || Bins.Count() == 0)
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Warning, "DailyOrHourlySummary.Summarize: No bins");
                return;
            }
            SummarizeHeader();
            // Each value is counted into the ranges defined by Bins.
            SummaryHistogram = new Histogram<TValue>(Values, Bins);
        }

        #endregion

        #region Report

        #region Report Fields
        /// <summary>
        /// Column order here must match the field order in Report.
        /// </summary>
        private string[] reportHeaders = new string[] { 
            "guid", 
            "interval_start_utc",
            "interval_end_utc",
            "interval_local_start",
            "interval_local_end",
            "dt",
            "sample_count"
        };
        #endregion

        public virtual string ReportHeaders()
        {
            return string.Join(DCADBHelper.Delimeter, reportHeaders);
        }

        /// <summary>
        /// Subclasses call this first and append their own columns, so the base columns always lead
        /// each row.
        /// </summary>
        public virtual string Report()
        {
            return string.Join(DCADBHelper.Delimeter, new object[]{
                DCADBHelper.DCAGuid,
                CommonHelper.ToDCAReportString(OpenTimeUTC), 
                CommonHelper.ToDCAReportString(CloseTimeUTC),
                CommonHelper.ToDCAReportString(OpenTimeLocal), 
                CommonHelper.ToDCAReportString(CloseTimeLocal),
                CommonHelper.ToDCAReportString(Date),
                SampleCount});
        }
        #endregion

        #region Fields

        /// <summary>
        /// Set once by the constructor; every header, value and count computation reads from it.
        /// </summary>
        protected IEnumerable<Data<TData>> data = null;

        #endregion
    }
}
