using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DCA.Common;
using Intel.DCA.DBAccessLayer;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    /// <summary>
    /// Summary of system processor C state. C state is a measure of actual process activity.
    /// </summary>
    public class CStateSummary : Intel.DCA.OSPerfCounterAnalyzerTasks.DailyOrHourlySummary<double?, double>, ISummaryReport 
    {
        //values in the data passed to the constructor is IEnumerable<Data<double?>>

        /// <summary>
        /// The Logical Processor ID.
        /// </summary>
        public string CPUID { get; protected set; }
        /// <summary>
        /// Eleven edges from 0 to 100 in steps of 10, matching percentage processor time.
        /// </summary>
        private double[] defaultBins = new double[] { 0.0, 10.0, 20.0, 30.0, 40.0, 50.0, 60.0, 70.0, 80.0, 90.0, 100.0 };

        /// <summary>
        /// Constructor for C state summary.
        /// </summary>
        /// <param name="cpuId">CPU ID: 0, 1, 2, 3, etc</param>
        /// <param name="data">Samples</param>
        /// <param name="summaryDuration">Summary Duration: HOURLY or DAILY</param>
        /// <param name="bins">Data bins</param>
        public CStateSummary(string cpuId, IEnumerable<Data<double?>> data, AnalyzerTask.SummaryDuration summaryDuration, double[] bins = null)
            : base(data, summaryDuration, bins)
        {
            CPUID = cpuId;
            // Falls back to the default edges when the caller passes none, so Summarize never
            // stops for missing bins.
            if (Bins == null || Bins.Count() == 0)
            {
                Bins = defaultBins;
            }
        }

        protected override double Average()
        {
            if (Values == null)
            {
                throw new InvalidOperationException("Values not available");
            }
            // Reads the raw data rather than Values; a null sample Value throws on the cast to
            // double.
            return data.Average(d => (double)d.Value);
        }

        /// <summary>
        /// Get the double values from Data Value field.
        /// </summary>
        /// <returns>IEnumerable double of CStateSample.Data.Value</returns>
        protected override IEnumerable<double> GetValuesForAnalysis()
        {
            // Deferred projection; it is evaluated again each time Values is enumerated, and null
            // Values throw on the cast.
            return data.Select(d => (double)d.Value);
        }

        protected override double Sum()
        {
            // C state reports use Average and the histogram only; calling Sum always throws.
            throw new NotSupportedException();
        }

        #region Report

        /// <summary>
        /// Represents Header of the summary report.
        /// </summary>
        /// <returns></returns>
        public override string ReportHeaders()
        {
            // SummaryHistogram must be set by Summarize first, otherwise this throws.
            return string.Join(DCADBHelper.Delimeter, new string[] { 
                base.ReportHeaders(),
                "cpu_id",
                "average",
                SummaryHistogram.ReportHeaders()});
        }

        /// <summary>
        /// Represents a row of report for the summary.
        /// </summary>
        /// <returns></returns>
        public override string Report()
        {
            return string.Join(DCADBHelper.Delimeter, new object[]{
                    base.Report(),
                    CPUID,
                    Average(),
                    SummaryHistogram.Report()});
        }
        #endregion
    }
}
