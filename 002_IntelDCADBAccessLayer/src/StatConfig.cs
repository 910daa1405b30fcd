/*
 * Builds and runs a statistics query over the counter tables and the INPUTS table, and can write
 * the resulting table out to a file. Callers set options through the public setters and then call
 * Build. Build evaluates the private query-segment properties, fills the _TSQL template with them,
 * runs the SQL through DBQueryEngine and returns a DataTable. SendToFile takes such a table and
 * writes it through a second connection, using the header passed to Initialize. Initialize must
 * run before Build or SendToFile, because both read the stored options. A metric must be set
 * before Build, because METRIC_SCOPE reads metric_name.
 */
using System;
using System.Data;

using Intel.DCA.Common;
using AnalyzerTask;

namespace Intel.DCA.DBAccessLayer
{
    #region StatConfig Class
    /// <summary>
    /// The fields are mutable state shared by the setters and the query builder, and nothing resets
    /// them after Build. A second Build on the same instance reuses every option and bin row added
    /// so far.
    /// </summary>
    public class StatConfig
    {
        #region Protected Members
        // Task context
        string V8Header;
        AnalyzerTaskExecutionOptions options;
        string metric_name;

        // Table indexes
        public enum _CounterTypes
        {
            /// <summary>
            /// The enum values are array positions. COUNTERS_TABLE casts CounterType to int and
            /// indexes CounterTypeTables, so these numbers must stay aligned with that array's
            /// order.
            /// </summary>
            BlobTimeData = 0,
            DoubleTimeData = 1,
            LLTimeData = 2,
            StringTimeData = 3,
            ULLTimeData = 4,
            UUIDTimeData = 5
        };
        public _CounterTypes CounterType = StatConfig._CounterTypes.DoubleTimeData;
        /// <summary>
        /// The order must match _CounterTypes, for example DoubleTimeData (1) selects
        /// "COUNTERS_DOUBLE_TIME_DATA".
        /// </summary>
        string[] CounterTypeTables = new string[] { "COUNTERS_BLOB_TIME_DATA", "COUNTERS_DOUBLE_TIME_DATA", "COUNTERS_LL_TIME_DATA",
                                                    "COUNTERS_STRING_TIME_DATA", "COUNTERS_ULL_TIME_DATA", "COUNTERS_UUID_TIME_DATA" };
        /// <summary>
        /// With Day, addfield wraps MEASUREMENT_TIME in strftime('%Y-%m-%d', ...). Because the
        /// default GROUP BY uses the dt alias, rows are then grouped per calendar day rather than
        /// per timestamp.
        /// </summary>
        public enum _AggregationTypes { None, Day };
        public _AggregationTypes AggregationType = _AggregationTypes.None;

        // Boolean switches
        bool use_like = false;
        /// <summary>
        /// Together with use_like this picks one of IN, NOT IN, LIKE or NOT LIKE in _IN_LIKE.
        /// </summary>
        bool use_not = false;

        // Query segments
        string order_by = string.Empty;
        /// <summary>
        /// When this is empty, GROUP_BY builds its own default list; when it is set, it replaces
        /// that list entirely.
        /// </summary>
        string group_by = string.Empty;

        // String constants
        const string _TDP_INPUT_NAME = "HW_META:::BASETDP:WATTS:";
        /// <summary>
        /// This must equal the table name hard-coded in SELECT_DEPENDENCY, because JOIN_ON joins by
        /// this constant while the temp table is created by that literal text.
        /// </summary>
        const string _TDP_ALIAS_NAME = "___TDP";
        /// <summary>
        /// addbin multiplies bin bounds by T.TDP_VALUE, so this alias links the bins to the joined
        /// temp table.
        /// </summary>
        const string _TDP_USE_ALIAS = "T";
        const string _TDP_FIELD_NAME = "TDP_VALUE";
        const string _TDP_FIELD_ALIAS = "tdp";
        /// <summary>
        /// COUNTERS_TABLE appends the literal " C" instead of using this constant, so the two must
        /// agree.
        /// </summary>
        const string _COUNTER_ALIAS_NAME = "C";

        const string _INPUT_TABLE_NAME = "INPUTS";
        /// <summary>
        /// _IN_LIKE writes the literal "I.INPUT_DESCRIPTION", which depends on this alias staying
        /// "I".
        /// </summary>
        const string _INPUT_ALIAS_NAME = "I";
        const string _INPUT_ALIAS_SESSION = "S";

        const string _COUNTER_VALUE_FIELD = "VALUE";
        const string _COUNTER_VALUE_ALIAS = "Value";

        const string _COUNTER_MEASTIME_FIELD = "MEASUREMENT_TIME";
        /// <summary>
        /// ORDER_BY hard-codes "dt", so renaming this alias also requires changing that string.
        /// </summary>
        const string _COUNTER_MEASTIME_ALIAS = "dt";

        const string _COUNTER_PRIVATE_FIELD = "PRIVATE_DATA";
        /// <summary>
        /// GROUP_BY appends the literal ", instance", and ", session" for the alias below, so these
        /// aliases must keep those names.
        /// </summary>
        const string _COUNTER_PRIVATE_ALIAS = "instance";

        const string _INPUT_NAME_FIELD = "INPUT_DESCRIPTION";
        const string _INPUT_NAME_ALIAS = "name";

        const string _INPUT_ID_FIELD = "ID_INPUT";
        const string _INPUT_ID_ALIAS = "id";

        const string _INPUT_SESSION_FIELD = "SESSION_ID";
        const string _INPUT_SESSION_ALIAS = "session";

        /// <summary>
        /// These four aliases name the aggregate columns. The min and max aliases are also used as
        /// column names of bin_ranges.
        /// </summary>
        const string _COUNTER_MIN_ALIAS = "min_val";
        const string _COUNTER_MAX_ALIAS = "max_val";
        const string _COUNTER_AVG_ALIAS = "avg_val";
        const string _COUNTER_COUNT_ALIAS = "rec_cnt";

        // Query options
        bool use_tdp = false;
        bool use_private_data = false;
        /// <summary>
        /// Sessions are on by default, so the INPUTS join matches on both ID_INPUT and SESSION_ID
        /// unless RemoveSession is called.
        /// </summary>
        bool use_session_id = true;

        bool add_min_val_column = false;
        bool add_max_val_column = false;
        bool add_mean_val_column = false;
        bool add_val_count_column = false;

        // Value precision
        int val_precision = -1;

        // Bin configuration
        bool use_max = false;
        /// <summary>
        /// Columns are added lazily by the first AddBinRange. DATA_COLUMNS uses a column count of
        /// zero to mean no bins were configured.
        /// </summary>
        DataTable bin_ranges = new DataTable();

        // SQL string support
        string _TSQL = @"{0} SELECT {1} FROM {2} {3} WHERE {4} {5} {6};";
        #endregion

        /// <summary>
        /// Both Build and SendToFile dereference options, and SendToFile uses _v8 as the output
        /// filename prefix.
        /// </summary>
        public void Initialize(string _v8, AnalyzerTaskExecutionOptions _o)
        {
            V8Header = _v8;
            options = _o;
        }

        #region Query Options
        /// <summary>
        /// Only replaces the name. Any LIKE or NOT flags left by earlier calls stay in effect.
        /// </summary>
        public void MetricName(string m)
        {
            metric_name = m;
        }
        /// <summary>
        /// use_not is not cleared here, so calling this after MetricNotLike or MetricNot still
        /// produces NOT LIKE.
        /// </summary>
        public void MetricLike(string m)
        {
            use_like = true;
            metric_name = m;
        }
        public void MetricNotLike(string m)
        {
            use_like = true;
            use_not = true;
            metric_name = m;
        }
        /// <summary>
        /// Resets both flags, giving a plain IN match. Use this or MetricNot to leave a LIKE mode.
        /// </summary>
        public void Metric(string m)
        {
            use_like = false;
            use_not = false;
            metric_name = m;
        }
        public void MetricNot(string m)
        {
            use_like = false;
            use_not = true;
            metric_name = m;
        }
        /// <summary>
        /// The column list is appended after the fixed "dt" key, for example "ORDER BY dt, name".
        /// </summary>
        public void OrderBy(string o)
        {
            order_by = o;
        }
        public void GroupBy(string g)
        {
            group_by = g;
        }
        /// <summary>
        /// Enabling this adds the temporary TDP table to the statement, cross-joins it as T and
        /// adds a tdp output column. It also makes every bin bound a multiple of T.TDP_VALUE.
        /// </summary>
        public void UseRAP()
        {
            use_tdp = true;
        }
        public void RemoveRAP()
        {
            use_tdp = false;
        }
        /// <summary>
        /// Adds the PRIVATE_DATA column as instance and, when no custom GROUP BY is set, adds
        /// instance to the grouping.
        /// </summary>
        public void AddInstance()
        {
            use_private_data = true;
        }
        public void RemoveInstance()
        {
            use_private_data = false;
        }
        public void AddSession()
        {
            use_session_id = true;
        }
        public void RemoveSession()
        {
            use_session_id = false;
        }

        /// <summary>
        /// The aggregate columns come from addfunc and are computed per GROUP BY group.
        /// </summary>
        public void AddMinimumValue()
        {
            add_min_val_column = true;
        }
        public void RemoveMinimumValue()
        {
            add_min_val_column = false;
        }
        public void AddMaximumValue()
        {
            add_max_val_column = true;
        }
        public void RemoveMaximumValue()
        {
            add_max_val_column = false;
        }
        public void AddAverageValue()
        {
            add_mean_val_column = true;
        }
        public void RemoveAverageValue()
        {
            add_mean_val_column = false;
        }
        public void AddRecordCount()
        {
            add_val_count_column = true;
        }
        public void RemoveRecordCount()
        {
            add_val_count_column = false;
        }

        /// <summary>
        /// Values of zero or below clamp to 0, which behaves like RemovePrecision because every
        /// check needs val_precision &gt; 0. For example, SetPrecision(2) gives
        /// "ROUND(AVG(VALUE),2) AS avg_val".
        /// </summary>
        public void SetPrecision(int decimals)
        {
            val_precision = decimals > 0 ? decimals : 0;
        }

        public void RemovePrecision()
        {
            val_precision = -1;
        }

        /// <summary>
        /// Each call appends one row and creates no_of_columns count columns named name_start
        /// through name_(start+columns-1). With UseRAP the multipliers scale the TDP value;
        /// otherwise they are absolute value bounds.
        /// </summary>
        public void AddBinRange(string name, double min_multiplier, double max_multiplier, int no_of_columns, int bin_col_start = 0)
        {
            if (bin_ranges.Columns.Count == 0)
            {
                bin_ranges.Columns.Add(_INPUT_NAME_ALIAS, typeof(string));
                bin_ranges.Columns.Add(_COUNTER_MIN_ALIAS, typeof(double));
                bin_ranges.Columns.Add(_COUNTER_MAX_ALIAS, typeof(double));
                bin_ranges.Columns.Add("columns", typeof(int));
                bin_ranges.Columns.Add("start", typeof(int));
            }
            bin_ranges.Rows.Add(new object[] { name, min_multiplier, max_multiplier, no_of_columns, bin_col_start });
        }
        #endregion
        
        #region Query Builder
        /// <summary>
        /// Yields statements placed ahead of the SELECT, or an empty string. The temporary table is
        /// dropped and rebuilt on every Build and holds one TDP_VALUE row for each matching counter
        /// record.
        /// </summary>
        string SELECT_DEPENDENCY
        {
            get
            {
                string s = string.Empty;

                //  TDP will use as a dependency for calculation of bins based on TDP
                if (use_tdp)
                    s =
    @"

                        DROP TABLE IF EXISTS ___TDP;

                        CREATE TEMPORARY TABLE ___TDP
                        AS
                            SELECT
                                TDPC.VALUE AS TDP_VALUE
                                FROM COUNTERS_DOUBLE_TIME_DATA TDPC
                                WHERE TDPC.ID_INPUT IN
                                (
                                    SELECT TIN.ID_INPUT FROM INPUTS TIN WHERE TIN.INPUT_DESCRIPTION = '" + _TDP_INPUT_NAME + @"'
                                )
                        ;

                    ";
                return s;
            }
        }

        /// <summary>
        /// delim prefixes ", " so a column list can be built by concatenation. For example,
        /// ("C","VALUE","Value",true) gives ", C.VALUE AS Value".
        /// </summary>
        string addfield(string table, string field, string alias, bool delim)
        {
            string s = string.Empty;
            string d = delim ? @", " : string.Empty;

            // Only MEASUREMENT_TIME is rewritten under Day aggregation; every other field is
            // emitted as table.field.
            if(AggregationType == _AggregationTypes.Day && field.Equals(_COUNTER_MEASTIME_FIELD))
            {
                s = string.Format(@"{0} strftime('%Y-%m-%d',{1}.{2}) AS {3}", d, table, field, alias);
            }
            else
            {
                s = string.Format(@"{0}{1}.{2} AS {3}", d, table, field, alias);
            }

            return s;
        }

        /// <summary>
        /// ROUND is applied only when a positive precision is set, an alias is requested and the
        /// function is not COUNT, since rounding a count is pointless. use_as=false yields the bare
        /// call, for example "MAX(VALUE)".
        /// </summary>
        string addfunc(string fn, string field, string alias, bool delim, bool use_as = true)
        {
            string s = delim ? @", " : string.Empty;
            if(val_precision > 0 && use_as && ! fn.Equals("COUNT"))
            {
                return string.Format(@"{0}ROUND({1}({2}),{3}) AS {4}", s, fn, field, val_precision, alias);
            }
            else if (use_as)
            {
                return string.Format(@"{0}{1}({2}) AS {3}", s, fn, field, alias);
            }
            else
            {
                return string.Format(@"{0}{1}({2})", s, fn, field);
            }
        }

        /// <summary>
        /// The SQL emits a count of VALUE within the bin, and COUNT skips the NULL returned by the
        /// CASE when no WHEN matches. With TDP, (0.5, 0.75) gives VALUE &gt;= T.TDP_VALUE * 0.5 AND
        /// VALUE &lt; T.TDP_VALUE * 0.75.
        /// </summary>
        string addbin(double min, double max, string name, bool delim, bool use_max = false)
        {
            string s = delim ? @", " : string.Empty;
            string r = string.Empty;

            if (use_tdp)
            {
                // When max > min the bin is half-open, [min, max). Otherwise it has no upper
                // bound.
                if (max > min)
                {
                    r = string.Format(
                                        @"{0}COUNT(CASE WHEN {1} >= {2}.{3} * {4} AND {1} < {2}.{3} * {5} THEN {1} END) AS {6}", 
                                        s, _COUNTER_VALUE_FIELD, _TDP_USE_ALIAS, _TDP_FIELD_NAME, min, max, name
                                     );
                }
                else
                {
                    r = string.Format(
                                        @"{0}COUNT(CASE WHEN {1} >= {2}.{3} * {4} THEN {1} END) AS {5}", 
                                        s, _COUNTER_VALUE_FIELD, _TDP_USE_ALIAS, _TDP_FIELD_NAME, min, name
                                     );
                }
            }
            else
            {
                if (max > min)
                {
                    r = string.Format(
                                        @"{0}COUNT(CASE WHEN {1} >= {2} AND {1} < {3} THEN {1} END) AS {4}", 
                                        s, _COUNTER_VALUE_FIELD, min, max, name
                                     );
                }
                else if (max != min)
                {
                    r = string.Format(@"{0}COUNT(CASE WHEN {1} >= {2} THEN {1} END) AS {3}", 
                                        s, _COUNTER_VALUE_FIELD, min, name);
                }
                else
                {
                    r = string.Format(@"{0}COUNT({1}) AS {2}", s, _COUNTER_VALUE_FIELD, name);
                }
            }
            return r;
        }

        /// <summary>
        /// Value, dt, name and id are always emitted first. Every later column uses s.Length &gt; 0
        /// as its delimiter flag, so the order of these appends sets the column order of the
        /// result.
        /// </summary>
        string DATA_COLUMNS
        {
            get
            {
                string s = string.Empty;

                s += addfield(_COUNTER_ALIAS_NAME, _COUNTER_VALUE_FIELD,     _COUNTER_VALUE_ALIAS,           s.Length > 0);
                s += addfield(_COUNTER_ALIAS_NAME, _COUNTER_MEASTIME_FIELD,  _COUNTER_MEASTIME_ALIAS,        s.Length > 0);
                s += addfield(_INPUT_ALIAS_NAME,   _INPUT_NAME_FIELD,        _INPUT_NAME_ALIAS,              s.Length > 0);
                s += addfield(_INPUT_ALIAS_NAME,   _INPUT_ID_FIELD,          _INPUT_ID_ALIAS,                s.Length > 0);

                if (use_session_id)
                {
                    s += addfield(_INPUT_ALIAS_NAME,   _INPUT_SESSION_FIELD,     _INPUT_SESSION_ALIAS,       s.Length > 0);
                }

                if (use_tdp)
                {
                    s += addfield(_TDP_USE_ALIAS,      _TDP_FIELD_NAME,          _TDP_FIELD_ALIAS,           s.Length > 0);
                }

                if (use_private_data)
                {
                    s += addfield(_COUNTER_ALIAS_NAME, _COUNTER_PRIVATE_FIELD, _COUNTER_PRIVATE_ALIAS, s.Length > 0);
                }

                if (add_min_val_column)
                {
                    s += addfunc(       "MIN",         _COUNTER_VALUE_FIELD,     _COUNTER_MIN_ALIAS,           s.Length > 0);
                }

                if (add_max_val_column)
                {
                    s += addfunc(       "MAX",         _COUNTER_VALUE_FIELD,     _COUNTER_MAX_ALIAS,           s.Length > 0);
                }

                if (add_mean_val_column)
                {
                    s += addfunc(       "AVG",         _COUNTER_VALUE_FIELD,     _COUNTER_AVG_ALIAS,           s.Length > 0);
                }

                if (add_val_count_column)
                {
                    s += addfunc(      "COUNT",        _COUNTER_VALUE_FIELD,     _COUNTER_COUNT_ALIAS,         s.Length > 0);
                }

                // Each bin row expands into bin_columns consecutive count columns appended after
                // the aggregates.
                if(bin_ranges.Columns.Count > 0)
                {
                    foreach (DataRow r in bin_ranges.Rows)
                    {
                        double    bin_value_min = System.Convert.ToDouble(r[ _COUNTER_MIN_ALIAS ]);
                        double    bin_value_max = System.Convert.ToDouble(r[ _COUNTER_MAX_ALIAS ]);
                        string    bin_base_name = System.Convert.ToString(r[      _INPUT_NAME_ALIAS ]);
                        int       bin_columns   = System.Convert.ToInt16( r[ @"columns" ]);
                        int       bin_col_start = System.Convert.ToInt16( r[  @"start"   ]);
                        double    bin_width;
                        double    range_start;
                        double    range_end;
                        string    custom_column;

                        // Zero or negative column counts are treated as one bin, which avoids
                        // dividing by zero below.
                        if (bin_columns < 1) 
                            bin_columns = 1;

                        // A bin row whose min and max sum to zero (for example 0 and 0) switches
                        // to bins 1/columns wide, but only when TDP scaling is off.
                        use_max = !use_tdp && ((bin_value_min + bin_value_max) == 0);

                        // For example, min 0, max 0 and 4 columns give width 0.25 and bins
                        // [0,0.25), [0.25,0.5), [0.5,0.75) and [0.75,1). Min 0.5, max 1.5 and 4
                        // columns give [0.5,0.75) up to [1.25,1.5).
                        if(use_max)
                            bin_width = 1.0 / (bin_columns);
                        else
                            bin_width = (bin_value_max - bin_value_min) / (bin_columns);

                        // The width was already computed from the unrounded bounds. Rounding here
                        // only moves the starting point of the first bin.
                        if(val_precision > 0)
                        {
                            bin_value_min = Math.Round(bin_value_min, val_precision);
                            bin_value_max = Math.Round(bin_value_max, val_precision);
                        }
                        
                        range_start = bin_value_min;
                        // Later bin edges come from repeated floating-point addition of bin_width,
                        // so they can differ slightly from min + k*width.
                        range_end = bin_value_min + bin_width;

                        for(int i = 0; i < (bin_columns); i++)
                        {
                            // With name "pwr" and start 2, the columns are pwr_2, pwr_3 and so on.
                            // The start lets several bin rows continue one numbered series.
                            custom_column = bin_base_name + "_" + (bin_col_start + i);

                            // The sign of bin_width picks addbin's case. A positive width gives
                            // half-open bins. Without TDP, a negative width gives open-ended >=
                            // bins, and a zero width (equal nonzero bounds) makes every column a
                            // plain COUNT(VALUE).
                            s += addbin(range_start, range_end, custom_column, s.Length > 0, use_max);

                            range_start = range_end;
                            range_end += bin_width;
                        }
                    }//foreach
                }//if-bins

                return s;
            }//get data_columns
        }

        /// <summary>
        /// For example, DoubleTimeData yields "COUNTERS_DOUBLE_TIME_DATA C".
        /// </summary>
        string COUNTERS_TABLE
        {
            get
            {
                return CounterTypeTables[(int)CounterType] + " C";
            }
        }

        /// <summary>
        /// The counters join INPUTS on ID_INPUT, plus SESSION_ID when sessions are on. The TDP join
        /// has no ON clause, so it pairs each counter row with every row of the temp table.
        /// </summary>
        string JOIN_ON
        {
            get
            {
                string s = string.Empty;
                string j = string.Empty;

                if(use_tdp)
                {
                    j = string.Format(@"JOIN {0} {1}", _TDP_ALIAS_NAME, _TDP_USE_ALIAS);
                }

                if(use_session_id)
                {
                    s = string.Format(@"INNER JOIN {0} {1} ON {1}.{2} = {3}.{2} AND {1}.{4} = {3}.{4} {5}",
                                                       _INPUT_TABLE_NAME,  _INPUT_ALIAS_NAME,
                                                       _INPUT_ID_FIELD,    _COUNTER_ALIAS_NAME,
                                                       _INPUT_SESSION_FIELD,
                                                       j
                                     );
                }
                else
                {
                    s = string.Format(@"INNER JOIN {0} {1} ON {1}.{2} = {3}.{2} {4}",
                                                       _INPUT_TABLE_NAME,  _INPUT_ALIAS_NAME,
                                                       _INPUT_ID_FIELD,    _COUNTER_ALIAS_NAME,
                                                       j
                                     );
                }
                return s;
            }
        }

        /// <summary>
        /// For example, use_like with use_not gives "I.INPUT_DESCRIPTION NOT LIKE".
        /// </summary>
        string _IN_LIKE
        {
            get
            {
                string s = use_like ? @"LIKE" : @"IN";

                if (use_not)
                    s = @"NOT " + s;

                s = @"I.INPUT_DESCRIPTION " + s;
                return s;
            }
        }

        /// <summary>
        /// LIKE wraps the name as ('%name%'). A name starting with "(" is used verbatim, for
        /// example "('a','b')". A name starting with a quote is only parenthesised, unescaped. Any
        /// other name is quoted with its quotes doubled, so "it's" becomes ('it''s').
        /// </summary>
        string METRIC_SCOPE
        {
            get
            {
                string s;
                if (use_like) s = @"('%" + metric_name.Replace("'", "''") + @"%')";
                else if (metric_name.StartsWith(@"(")) s = metric_name;
                else if (metric_name.StartsWith(@"'")) s = @"(" + metric_name + @")"; 
                else s = @"('" + metric_name.Replace("'", "''") + @"')";
                return _IN_LIKE + s;
            }
        }
        /// <summary>
        /// A GROUP BY is always emitted, so every query aggregates. The default is "GROUP BY dt",
        /// followed by ", instance" and ", session" when those columns are enabled.
        /// </summary>
        string GROUP_BY
        {
            get
            {
                string s = @"GROUP BY ";
                if (group_by.Equals(string.Empty))
                {
                    s += _COUNTER_MEASTIME_ALIAS;
                    if (use_private_data) s += @", instance";
                    if (use_session_id) s += @", session";
                }
                else
                {
                    s += group_by;
                }
                return s;
            }
        }

        /// <summary>
        /// dt always leads the ordering. OrderBy can only add tie-breakers after it.
        /// </summary>
        string ORDER_BY
        {
            get
            {
                string s = @"ORDER BY dt";
                if (!order_by.Equals(string.Empty))
                {
                    s = s + ", " + order_by;
                }
                return s;
            }
        }
        #endregion

        #region Process
        /// <summary>
        /// The template receives, in order: the dependency statements, the column list, the table,
        /// the joins, the WHERE condition, the grouping and the ordering. The properties are
        /// evaluated before the try block, so errors while composing the SQL reach the caller
        /// instead of being logged.
        /// </summary>
        public DataTable Build()
        {
            string s = string.Format(_TSQL, 
                                            SELECT_DEPENDENCY, 
                                            DATA_COLUMNS, 
                                            COUNTERS_TABLE, 
                                            JOIN_ON, 
                                            METRIC_SCOPE, 
                                            GROUP_BY, 
                                            ORDER_BY);

            options.Logger.Log(SvcLogger.LogLevel.SvcError, @"StatConfig.Build(SQL) :: " + s);
            DBQueryEngine dbQueryEngine = new DBQueryEngine();
            DataTable data_table = new DataTable();

            // If connecting or querying throws, the exception is logged and the empty table
            // created above is returned.
            try
            {
                dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                data_table = dbQueryEngine.RetrieveTableData(s);
            }
            catch (Exception e)
            {
                options.Logger.Log(SvcLogger.LogLevel.SvcCritical, "Exception while running StatConfig.Build(): " + e.Message + @" (" + e.ToString() + @")");
            }
            finally
            {
                // Runs whether or not the query succeeded, so each Build opens and closes its own
                // connection.
                dbQueryEngine.CloseDBConnection();
            }

            return data_table;
        }
        #endregion

        #region Output
        public void SendToFile(DataTable table)
        {
            if (!table.IsInitialized) return;
            if (table.Rows.Count <= 0) return;

            DBQueryEngine dbQueryEngine = new DBQueryEngine();

            try
            {
                dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                string V8Row;

                dbQueryEngine.GetV8RowHeader(options.SystemGuid, out V8Row, '\u0001');

                LogQueryResultsConfig query_log = new LogQueryResultsConfig();

                // Each written row is prefixed with the fetched header, and the file goes under
                // CollectorDataLocation with the Initialize header as its name prefix.
                query_log.Prefix = V8Row;
                query_log.DirectoryPath = options.CollectorDataLocation;
                query_log.FilenamePrefix = V8Header;

                dbQueryEngine.logDataTableResults(query_log, table);
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so callers cannot tell whether the file
                // was written.
                options.Logger.Log(SvcLogger.LogLevel.SvcCritical, "Exception while running StatConfig.SendToFile: " + e.ToString() + @"; " + e.Message.ToString());
            }
            finally
            {
                dbQueryEngine.CloseDBConnection();
            }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// These numbers do not match _CounterTypes (Double is 3 here but DoubleTimeData is 1), so the
    /// two enums cannot be cast into each other.
    /// </summary>
    public enum ILDataTypes
    {
        Unknown = 0,        
        UnsignedLong = 1,
        Long = 2,
        Double = 3,
        String = 4,
        Blob = 5,
        UUID = 6,
        Undefined = 7
    }
}
