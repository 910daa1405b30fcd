/*
 * Reads the sampled values of the requested metrics from a collector database and groups them by
 * measurement time. One SQL query joins INPUTS with the union of the four COUNTERS_*_TIME_DATA
 * tables. A case expression turns each input description that matches a metric's LIKE pattern into
 * that metric's number. The ordered rows are then folded into SampleData objects, one per distinct
 * time, each holding MetricData built from the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace Intel.DCA.Common
{
    /// <summary>
    /// Reads sampled metrics straight from the collector database.
    /// </summary>
    public class DIRECT_DB_ACCESS
    {
        /// <summary>
        /// The samples of the metrics in metricsList (from every COUNTERS_*_TIME_DATA table), one
        /// SampleData per measurement time in ascending time. Empty when the database cannot be read;
        /// the failure is logged.
        /// </summary>
        public List<SampleData> GetSampleData(string dbFile, SvcLogger logger, MetricsList metricsList)
        {
            List<SampleData> samples = new List<SampleData>();
            // With no metrics the case expression would have no branches, so the empty list is
            // returned before any SQL is built.
            if (metricsList.Metrics.Count == 0)
            {
                return samples;
            }
            // Each metric adds a parameter @m<number> bound to its pattern from MetricsMap.Inputs.
            // The when branches test the patterns in list order, so a description matching two
            // patterns gets the first metric's number; metrics 3 and 7 give "case when … like @m3
            // then 3 when … like @m7 then 7".
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            StringBuilder metricCase = new StringBuilder("case");
            foreach (MetricsMap.metrics metric in metricsList.Metrics)
            {
                parameters.Add(new SqliteParameter("@m" + (int)metric, MetricsMap.Inputs[metric]));
                metricCase.Append(" when I.INPUT_DESCRIPTION like @m" + (int)metric + " then " + (int)metric);
            }
            // VALUE is cast to text so that the string, integer and double tables unite into one
            // column; MetricData parses the numbers back from that text.
            string sql = @"select MEASUREMENT_TIME, VALUE, PRIVATE_DATA, METRIC from (
                               select C.MEASUREMENT_TIME, cast(C.VALUE as text) as VALUE, C.PRIVATE_DATA, C.SESSION_ID, " + metricCase + @" end as METRIC
                               from INPUTS I inner join (
                                   select MEASUREMENT_TIME, ID_INPUT, VALUE, PRIVATE_DATA, SESSION_ID from COUNTERS_STRING_TIME_DATA
                                   union all select MEASUREMENT_TIME, ID_INPUT, VALUE, PRIVATE_DATA, SESSION_ID from COUNTERS_ULL_TIME_DATA
                                   union all select MEASUREMENT_TIME, ID_INPUT, VALUE, PRIVATE_DATA, SESSION_ID from COUNTERS_LL_TIME_DATA
                                   union all select MEASUREMENT_TIME, ID_INPUT, VALUE, PRIVATE_DATA, SESSION_ID from COUNTERS_DOUBLE_TIME_DATA) C
                               on I.ID_INPUT = C.ID_INPUT and I.SESSION_ID = C.SESSION_ID)
                           where METRIC is not null and MEASUREMENT_TIME is not null";
            // Keeps only sessions whose DB_META_DATA holds non-null values for all four open and
            // close time keys.
            if (metricsList.SessionsWithMetaDataOnly)
            {
                sql += @" and SESSION_ID in (select SESSION_ID from DB_META_DATA
                                             where KEY in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') and VALUE is not null
                                             group by SESSION_ID having count(distinct KEY) = 4)";
            }
            // Ordering by julianday sorts by the time's value rather than its text and makes rows
            // of equal time adjacent, which the grouping loop below depends on.
            sql += " order by julianday(MEASUREMENT_TIME), METRIC";

            try
            {
                using (DBQueryEngine engine = new DBQueryEngine())
                {
                    engine.InitDBConnection(dbFile, logger);
                    SampleData sample = null;
                    foreach (DataRow row in engine.RetrieveTableData(sql, parameters.ToArray()).Rows)
                    {
                        DateTime time = Convert.ToDateTime(row[0], CultureInfo.InvariantCulture);
                        // A new sample starts whenever the time differs from the previous row's,
                        // so equal times that were not adjacent would split into separate samples.
                        if (sample == null || sample.MEASUREMENT_TIMESTAMP != time)
                        {
                            sample = new SampleData(time);
                            samples.Add(sample);
                        }
                        sample.Metrics.Add(new MetricData((MetricsMap.metrics)Convert.ToInt32(row[3]), row[1], row[2]));
                    }
                }
            }
            catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.ERROR, "Cannot read the sampled metrics from " + dbFile + ": " + e.Message);
                // Clearing drops samples gathered before the failure, so callers get either every
                // row or none.
                samples.Clear();
            }
            return samples;
        }
    }
}
