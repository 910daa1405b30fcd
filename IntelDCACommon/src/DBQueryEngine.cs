using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace Intel.DCA.Common
{
    /// <summary>
    /// Runs SQL on one SQLite database file (the collector's database or a task's own *.atldb) and
    /// writes query results as V8 report files.
    /// </summary>
    public class DBQueryEngine : IDisposable
    {
        private const char V8Delimiter = '\u0001';

        private SqliteConnection connection;

        private SvcLogger logger;

        /// <summary>
        /// Opens dbFile, creating it when it does not exist; an existing file is kept as it is.
        /// </summary>
        public void InitDBConnection(string dbFile, SvcLogger logger)
        {
            this.logger = logger;
            CloseDBConnection();
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString());
            connection.Open();
        }

        /// <summary>
        /// Safe to call when never opened and more than once.
        /// </summary>
        public void CloseDBConnection()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        public void Dispose()
        {
            CloseDBConnection();
        }

        /// <summary>
        /// Runs a statement that returns no rows (ATTACH, CREATE, INSERT, DELETE ...).
        /// </summary>
        public int RunQuery(string sql)
        {
            using (SqliteCommand command = CreateCommand(sql))
            {
                return command.ExecuteNonQuery();
            }
        }

        public DataTable RetrieveTableData(string sql)
        {
            return RetrieveTableData(sql, new SqliteParameter[0]);
        }

        /// <summary>
        /// Reads the whole result. A column gets the type its values have (DATETIME columns come as
        /// DateTime); a column whose rows hold integers and reals becomes double, other mixes object.
        /// </summary>
        internal DataTable RetrieveTableData(string sql, params SqliteParameter[] parameters)
        {
            DataTable table = new DataTable();
            using (SqliteCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(parameters);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        if (table.Columns.Contains(name))
                        {
                            name = name + "_" + i;
                        }
                        table.Columns.Add(name, ColumnType(rows, i));
                    }
                    foreach (object[] values in rows)
                    {
                        table.Rows.Add(values);
                    }
                }
            }
            return table;
        }

        private static Type ColumnType(List<object[]> rows, int column)
        {
            Type type = null;
            foreach (object[] row in rows)
            {
                object value = row[column];
                if (value == null || value is DBNull || value.GetType() == type)
                {
                    continue;
                }
                if (type == null)
                {
                    type = value.GetType();
                }
                else if ((type == typeof(long) || type == typeof(double)) && (value is long || value is double))
                {
                    type = typeof(double);
                }
                else
                {
                    return typeof(object);
                }
            }
            return type ?? typeof(object);
        }

        /// <summary>
        /// The fields that lead every V8 row: the system GUID and the analysed interval from
        /// db_meta_data (earliest OPEN_TIME_UTC, latest CLOSE_TIME_UTC, earliest OPEN_TIME_LOCAL,
        /// latest CLOSE_TIME_LOCAL, as yyyy-MM-dd HH:mm:ss), joined by delimiter. db_meta_data is named
        /// without a schema, so an attached collector database serves as well.
        /// </summary>
        public void GetV8RowHeader(string systemGuid, out string header, char delimiter = V8Delimiter)
        {
            const string sql = @"select min(case when KEY = 'OPEN_TIME_UTC' then datetime(VALUE) end),
                                        max(case when KEY = 'CLOSE_TIME_UTC' then datetime(VALUE) end),
                                        min(case when KEY = 'OPEN_TIME_LOCAL' then datetime(VALUE) end),
                                        max(case when KEY = 'CLOSE_TIME_LOCAL' then datetime(VALUE) end)
                                 from db_meta_data";
            DataRow interval = RetrieveTableData(sql).Rows[0];
            header = string.Join(delimiter.ToString(), new[] { systemGuid }.Concat(interval.ItemArray.Select(FormatValue)));
        }

        /// <summary>
        /// Runs config.Query and writes its rows as logDataTableResults does.
        /// </summary>
        public void LogQueryResults(LogQueryResultsConfig config)
        {
            logDataTableResults(config, RetrieveTableData(config.Query));
        }

        /// <summary>
        /// Writes the rows of table to DirectoryPath\FILENAMEPREFIX_yyyy-MM-dd-H-mm-ss.V8 (UTF-8, no
        /// byte-order mark): one line per row, config.Prefix and then the row's values, separated by
        /// \x01. A table without rows writes no file.
        /// </summary>
        public void logDataTableResults(LogQueryResultsConfig config, DataTable table)
        {
            if (table == null || table.Rows.Count == 0)
            {
                if (logger != null)
                {
                    logger.Log(SvcLogger.LogLevel.Info, "No rows to write for " + config.FilenamePrefix);
                }
                return;
            }
            string fileName = config.FilenamePrefix.ToUpper() + "_" + DateTime.Now.ToString("yyyy-MM-dd-H-mm-ss", CultureInfo.InvariantCulture) + ".V8";
            using (StreamWriter writer = new StreamWriter(Path.Combine(config.DirectoryPath, fileName), false, new UTF8Encoding()))
            {
                foreach (DataRow row in table.Rows)
                {
                    IEnumerable<string> fields = row.ItemArray.Select(FormatValue);
                    if (config.Prefix != null)
                    {
                        fields = new[] { config.Prefix }.Concat(fields);
                    }
                    writer.WriteLine(string.Join(V8Delimiter.ToString(), fields));
                }
            }
        }

        private static string FormatValue(object value)
        {
            if (value is DateTime)
            {
                return CommonHelper.ToDCAReportString((DateTime)value);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Per day and instance (PRIVATE_DATA) of histogram.MetricName in COUNTERS_DOUBLE_TIME_DATA:
        /// measurement_time, [metric_name,] instance, samples, mean, [HistMin, HistMax,] one count
        /// column per bin, maxval; the bracketed columns only when the histogram includes them.
        /// </summary>
        public DataTable RetrieveHistogram(HistogramStats histogram)
        {
            List<SqliteParameter> parameters = new List<SqliteParameter>
            {
                new SqliteParameter("@metric", histogram.MetricName),
                new SqliteParameter("@min", histogram.HistogramMin),
                new SqliteParameter("@max", histogram.HistogramMax)
            };
            StringBuilder sql = new StringBuilder("select date(D.MEASUREMENT_TIME) as measurement_time, ");
            if (histogram.IncludeMetricName)
            {
                sql.Append("@metric as metric_name, ");
            }
            sql.Append("D.PRIVATE_DATA as instance, count(*) as samples, round(avg(D.VALUE), 2) as mean, ");
            if (histogram.IncludeHistMin)
            {
                sql.Append("cast(@min as float) as HistMin, ");
            }
            if (histogram.IncludeHistMax)
            {
                sql.Append("cast(@max as float) as HistMax, ");
            }
            int numBins = histogram.HistBins.Length;
            for (int i = 0; i < numBins; i++)
            {
                parameters.Add(new SqliteParameter("@bin" + i, histogram.HistBins[i]));
                string upper = (i + 1 < numBins) ? " and D.VALUE < @bin" + (i + 1) : "";
                sql.Append("sum(case when D.VALUE >= @bin" + i + upper + " then 1 else 0 end) as " + histogram.BinLabel + i + ", ");
            }
            sql.Append(@"cast(round(max(D.VALUE), 3) as float) as maxval
                         from INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D on I.ID_INPUT = D.ID_INPUT and I.SESSION_ID = D.SESSION_ID
                         where I.INPUT_DESCRIPTION = @metric
                         group by date(D.MEASUREMENT_TIME), D.PRIVATE_DATA
                         order by date(D.MEASUREMENT_TIME), D.PRIVATE_DATA");
            return RetrieveTableData(sql.ToString(), parameters.ToArray());
        }

        /// <summary>
        /// The largest value recorded for the metric (an input description such as
        /// HW_META:::TJ_MAX::) in COUNTERS_DOUBLE_TIME_DATA, or 0 when it has none.
        /// </summary>
        public double GetMetricValue(string metricName)
        {
            const string sql = @"select max(D.VALUE) from INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D
                                 on I.ID_INPUT = D.ID_INPUT and I.SESSION_ID = D.SESSION_ID
                                 where I.INPUT_DESCRIPTION = @metric";
            object value = RetrieveTableData(sql, new SqliteParameter("@metric", metricName)).Rows[0][0];
            return (value is DBNull) ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private SqliteCommand CreateCommand(string sql)
        {
            if (connection == null)
            {
                throw new InvalidOperationException("The database connection is not open.");
            }
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            return command;
        }
    }
}
