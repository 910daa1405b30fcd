/*
 * Turns recorded frame-rate samples into per-application session records and writes them to an ATL
 * log. Execute reads foreground-application intervals and the distinct PIDs that have FPS data. It
 * keeps intervals whose PID reports FPS and that lasted longer than min_time_ms_fgnd_app, then
 * queries two time-ordered series: summed FPS per timestamp and a summed signal per timestamp. For
 * each kept interval, detect_game_sessions cuts both series to that window and splits it into
 * non-game and game phases, calling BuildFpsSessions for each phase long enough to report.
 * BuildFpsSessions adds a row with an FPS histogram to the table made by BuildFpsTable, and
 * Execute logs that table once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DCA.Common;
using System.Data;
using AnalyzerTask;

using ATLErrDefs = Intel.DCA.Common.SvcLogger.AtlErrorCodes;

namespace FPSAnalyzerTask
{
    /// <summary>
    /// Runs as an analyzer task; its tuning fields are instance state, so values read from policy
    /// in one Execute call stay in effect for later calls that find no policy.
    /// </summary>
    public class FPSAnalyzerTask : AnalyzerTaskBase
    {
        private const string ID = "FPSAnalyzerTask";

        /// <summary>
        /// Input description used both to find the PIDs that report FPS and to read the FPS values;
        /// string.Format inserts it into the SQL text.
        /// </summary>
        private string fps_metric_name = "OS:GFX:TRACE:GFX_PERF:FPS:PID";
        /// <summary>
        /// Input description of the signal series that drives the phase detection in
        /// detect_game_sessions.
        /// </summary>
        private string signal_metric_name = "OS:GFX:MATH:GFX_PERF:FPS:";

        // Minimum duration in millisecs of foreground application to consider for analysis
        private long min_time_ms_fgnd_app = 30000; 
        // Minimum duration in secs of the FPS session to process the game session further to build session report
        private int min_game_session_duration_secs = 10; 
        // Minimum number of FPS samples in a session to log the session to report. 
        // If the number of fps samples in the session are less than min_samples_to_log_session,
        // the session will not written to the report
        private int min_samples_to_log_session = 3;

        /// <summary>
        /// Phase tag stored in each session row's mode column; detect_game_sessions starts every
        /// interval in NON_GAMEPHASE.
        /// </summary>
        private enum Mode
        {
            NON_GAMEPHASE=0x01,
            GAMEPHASE=0x02
        };

        /// <summary>
        /// Class Constructor
        /// </summary>
        public FPSAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {

        }

        /// <summary>
        /// Used as the output file name prefix and as the source tag of ATL messages, except the
        /// exception message, which uses ID.
        /// </summary>
        string FpsAtlFilePrefix = "V8FPS";
        /// <summary>
        /// Width of each in-range histogram bin in frames per second.
        /// </summary>
        int BinSize = 5;
        readonly int lb_fps = 10;
        readonly int ub_fps = 200;
        /// <summary>
        /// Set by Execute before any session is built; BuildFpsSessions sizes its bin array from
        /// it.
        /// </summary>
        int NumBins = 0;

        /// <summary>
        /// A signal above this value, either now or signal_lookahead_num_samples rows ahead, ends a
        /// game phase and blocks the start of one.
        /// </summary>
        double non_game_phase_signal_threshold = (double) 12;
        /// <summary>
        /// The current signal must be at or below this value for a game phase to begin.
        /// </summary>
        double game_phase_signal_detection = (double)2;
        /// <summary>
        /// Number of rows detect_game_sessions looks ahead in the signal series when testing
        /// against non_game_phase_signal_threshold.
        /// </summary>
        int signal_lookahead_num_samples = 6;
        /// <summary>
        /// When greater than 0, an FPS sample above it also blocks the start of a game phase; the
        /// default 0 turns that check off.
        /// </summary>
        double game_phase_fps_threshold = (double)0;

        /// <summary>
        /// Analyzes the FPS data of the foreground applications and
        /// logs the detected FPS sessions to the ATL.
        /// </summary>
        /// <param name="options">
        /// Execution options of the analyzer task
        /// </param>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Policy values are applied before the log line, so the line shows the thresholds
            // actually in use.
            IntializeFpsConfig();
            options.Logger.Log(SvcLogger.LogLevel.Info, "non_game_phase_signal_threshold:" + non_game_phase_signal_threshold + 
                                                        " game_phase_fps_threshold:" + game_phase_fps_threshold + 
                                                        " signal_lookahead_num_samples:" + signal_lookahead_num_samples +
                                                        " game_phase_signal_detection:" + game_phase_signal_detection  +
                                                        " min_time_ms_fgnd_app:" + min_time_ms_fgnd_app);

            // (200 - 10) / 5 = 38 in-range bins at indices 1..38, plus 1 for below-range bin 0,
            // plus 3 overflow bins at 39..41, giving 42.
            NumBins = ((ub_fps - lb_fps) / BinSize) + 1 + 3; // Index 0-(Fps < Lbound) & NumBins-1 (> Ubound)
            // Created outside the try so that the finally block can close it; the early returns
            // before InitDBConnection still pass through that finally.
            DBQueryEngine _dbEngine = new DBQueryEngine();

            try
            {
                // Get foreground application activity table
                AnalyzerHelper aih = AnalyzerHelper.Instance;
                // Null and empty results are told apart below and logged with different error
                // codes; both end the run without writing a report.
                DataTable Fgnd_apps = aih.GetActiveForegroundProcess(DateTime.MinValue, options.IdcDatabaseFilename, options.Logger);

                if (Fgnd_apps == null)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, ATLErrDefs.ATL_UNIFIED_DATA_EXTRACTION_FAILURE, "Foreground data extraction failed", FpsAtlFilePrefix);
                    return;
                }
                else if (Fgnd_apps.Rows.Count == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, ATLErrDefs.ATL_INPUT_DATA_NOT_IN_REQUIRED_FORMAT, "Foreground data is missing", FpsAtlFilePrefix);
                    return;
                }

                // Opened only after foreground data is known to exist; every later query uses this
                // connection.
                _dbEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                //Gets the process ids involved in this collection  cycle                    
                string sql = string.Format("select distinct cast(d.private_data as text) pid from inputs i"
                                         + " inner join counters_double_time_data d on i.id_input=d.id_input"
                                         + " and i.session_id=d.session_id"
                                         + " where i.input_description = '{0}' ", fps_metric_name);

                // Yields one row per distinct PID, cast to text so it can be matched against the
                // foreground table's private_data strings.
                DataTable Processids = _dbEngine.RetrieveTableData(sql);

                if (Processids == null)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, ATLErrDefs.ATL_UNIFIED_DATA_EXTRACTION_FAILURE, "FPS data extraction failed", FpsAtlFilePrefix);
                    return;
                }
                else if (Processids.Rows.Count == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, ATLErrDefs.ATL_INPUT_DATA_NOT_IN_REQUIRED_FORMAT, "FPS data missing", FpsAtlFilePrefix);
                    return;
                }

                /**
                  Important FPS session criteria include the following
                   - Foreground application running for 30 secs and above
                   - Have fps data the duration the application was in the foreground
                   - Include only the foreground apps that has fps reported
                   - FPS greater than zero
                   - non-zero pid for which fps is reported
                   these are checked in building the query 

                **/

                // Get foreground application activity and pids information together
                var joinedData = from Fgnd_row in Fgnd_apps.AsEnumerable()
                                 join Fps_pid in Processids.AsEnumerable()
                                 on Fgnd_row.Field<string>("private_data")
                                equals Fps_pid.Field<string>("pid")
                                 select new { Fgnd_row, Fps_pid };


                // Keeps only intervals strictly longer than min_time_ms_fgnd_app, so with the
                // default 30000 an interval of exactly 30000 ms is dropped. Because the PID list
                // is distinct, each foreground row joins at most once.
                var CheckValidforAnalysis = joinedData.Where(o => o.Fgnd_row.Field<Int64>("duration_millisecs") > min_time_ms_fgnd_app).Select(o => o.Fgnd_row);
                DataRow[] ValidFgndapps = (from p in CheckValidforAnalysis select p).ToList().ToArray();

                if (ValidFgndapps.Count() == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, ATLErrDefs.ATL_INPUT_DATA_NOT_IN_REQUIRED_FORMAT, "No Foregound data is available for corresponding applications that fps data is generated with minimum duration", FpsAtlFilePrefix);                    
                    return;
                }

                // One row per timestamp, with FPS as the summed value and Pid as the largest
                // private_data; timestamps whose FPS sum is not positive are dropped, so every FPS
                // value later binned is above 0.
                sql = string.Format("select measurement_time,"
                                                             + " max(d.private_data) as Pid,"
                                                             + " sum(case when i.input_description='{0}' then value else 0 end) FPS"
                                    + " from inputs i inner join counters_double_time_data d"
                                    + " on i.id_input=d.id_input and i.session_id=d.session_id"
                                    + " where (i.input_description='{0}') and d.measurement_time is not null"
                                        +" group by d.measurement_time"
                                        +" having"
                                        +" sum(case when i.input_description='{0}' then value else 0 end) > 0" 
                                        +" and max(d.private_data) > 0"
                                        +" order by d.measurement_time asc", fps_metric_name);

                DataTable FpsReport = _dbEngine.RetrieveTableData(sql);

                //Retrieve FPS Sginal data
                sql = string.Format("select measurement_time,"
                                                    + "sum(case when i.input_description='{0}' then value else 0 end) as signal"
                                                    + " from inputs i inner join counters_double_time_data d"
                                                    + " on i.id_input=d.id_input and i.session_id=d.session_id"
                                                    + " where (i.input_description='{0}') and d.measurement_time is not null"
                                                    + " group by d.measurement_time"
                                                    + " order by d.measurement_time asc", signal_metric_name);
                
                // Unlike the FPS series, signal timestamps are kept even when their sum is zero.
                DataTable FpsReport_with_signal = _dbEngine.RetrieveTableData(sql);

                // A missing signal series is only logged; each interval then falls back to one
                // non-game session in detect_game_sessions.
                if (FpsReport_with_signal == null || FpsReport_with_signal.Rows.Count == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, ATLErrDefs.ATL_INPUT_DATA_NOT_IN_REQUIRED_FORMAT, "No FPS Signal data is available for fps data", FpsAtlFilePrefix);
                }

                // Sessions from every interval are appended to this one table, which is written
                // once at the end.
                DataTable fps = BuildFpsTable(NumBins);
                foreach (var row in ValidFgndapps)
                {
                    DateTime ts = Convert.ToDateTime(row["measurement_time"]);
                    // A negative duration makes Convert.ToUInt32 throw, which ends the whole run
                    // through the catch below.
                    uint duration_millisecs = Convert.ToUInt32(row["duration_millisecs"]);
                    // A row at 12:00:00 with 45000 ms covers 12:00:00 to 12:00:45, and the filter
                    // below includes both ends.
                    DateTime te = ts.AddMilliseconds((double)duration_millisecs);

                    string timerange = String.Format("measurement_time >= '{0}' and measurement_time <= '{1}'",ts,te);
                    string sortorder = "measurement_time asc";
                    // The two series are cut to the window independently, so index k in one array
                    // need not share a timestamp with index k in the other.
                    DataRow[] ResultsRows = FpsReport.Select(timerange, sortorder).ToList().ToArray();
                    DataRow[] ResultsRows_with_signal = null;
                    if (FpsReport_with_signal != null)
                    {
                        ResultsRows_with_signal = FpsReport_with_signal.Select(timerange, sortorder).ToList().ToArray();
                    }
                    detect_game_sessions(ref fps, row, ResultsRows, ResultsRows_with_signal);
                }

                // Filled by GetV8RowHeader for this system GUID and used as the prefix of each
                // logged row.
                String RowHeader = null;
                //Retrieve the row header for the ATL
                _dbEngine.GetV8RowHeader(options.SystemGuid, out RowHeader, '\u0001');

                LogQueryResultsConfig atlLogConfig = new LogQueryResultsConfig();
                atlLogConfig.Prefix = RowHeader;
                atlLogConfig.DirectoryPath = options.CollectorDataLocation; //Output location pushed to parser push
                // Output files are named with FpsAtlFilePrefix in the collector data directory.
                atlLogConfig.FilenamePrefix = FpsAtlFilePrefix;

                //Push the FPS session records to ATL
                _dbEngine.logDataTableResults(atlLogConfig, fps);
            }
            catch (Exception ex)
            {
                // Any exception in the steps above ends the run here without writing the table,
                // and it is reported both as an ATL message under ID and to the task logger.
                LogAtlMessage(SvcLogger.LogLevel.Fatal, ATLErrDefs.ATL_UNIFIED_DATA_EXTRACTION_FAILURE, "Exception while running FPS analyzer task: " + ex.ToString(), ID);
                options.Logger.Log(SvcLogger.LogLevel.Fatal, "Exception while running FPS Analyzer Task " + ex.ToString());    
            }
            finally
            {
                // Runs on every path out of the try, including the early returns.
                _dbEngine.CloseDBConnection();
            }
        }

        /// <summary>
        /// Splits one foreground interval into phases using the signal series and reports each
        /// phase that is long enough. Without signal rows, the whole interval becomes one
        /// NON_GAMEPHASE session of duration_millisecs / 1000 seconds, so 45500 ms gives 45.
        /// Otherwise k walks the signal rows while i, a second index into the same rows, marks the
        /// row that ends the current phase. i starts one behind k and falls one further behind each
        /// time a game phase begins, because that step skips i += 1.
        /// </summary>
        private void detect_game_sessions(ref DataTable fps_reports, 
                                            DataRow fgnd_data,
                                            DataRow[] fgnd_fps_data,
                                            DataRow[] fgnd_fps_signal_data)
        {
            Mode current_mode = Mode.NON_GAMEPHASE;
            // i and game_strt_idx are both indexes into the signal rows; game_strt_idx records
            // where the current phase began.
            uint i = 0;
            uint game_strt_idx = 0;
            bool game_find_window = false;

            if (fgnd_fps_signal_data == null || fgnd_fps_signal_data.Count() == 0)
            {
                BuildFpsSessions(ref fps_reports, current_mode, fgnd_data, Convert.ToDateTime(fgnd_data["measurement_time"]),
                             Convert.ToInt32(fgnd_data["duration_millisecs"]) / 1000,
                             fgnd_fps_data);
            }
            else
            {
                // Both timestamps start at the first signal row; global_start_ts is the start of
                // the phase being built.
                DateTime global_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[game_strt_idx]["measurement_time"]);
                DateTime game_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[i]["measurement_time"]);
                // One less than the row count: with 10 signal rows this is 9 and k runs from 1 to
                // 7, so the loop needs at least 4 rows and never takes row 0 or the last two as k.
                int signal_data_length = fgnd_fps_signal_data.Length-1;
                int fps_data_length = fgnd_fps_data.Length - 1;
                double signal = 0;
                double fps = 0;

                game_find_window = true;

                for (int k = 1; k < signal_data_length - 1; k++)
                {
                    signal = Convert.ToDouble(fgnd_fps_signal_data[k]["signal"]);

                    // FPS is taken by position k, not by timestamp; past the end of the FPS rows
                    // it counts as 0, which disables the FPS check.
                    if (k < fps_data_length)
                    {
                        fps = Convert.ToDouble(fgnd_fps_data[k]["fps"]);
                    }
                    else
                    {
                        fps = 0;
                    }
                    
                    if (current_mode == Mode.NON_GAMEPHASE)
                    {
                        if (signal > non_game_phase_signal_threshold && (!game_find_window))
                        {
                            current_mode = Mode.NON_GAMEPHASE;
                            game_find_window = true;
                        }
                        else
                        {
                            // A game phase begins only when none of these hold: the signal is
                            // above game_phase_signal_detection, the row
                            // signal_lookahead_num_samples ahead (tested only while inside
                            // signal_data_length) is above non_game_phase_signal_threshold, or FPS
                            // is above a positive game_phase_fps_threshold. With the defaults, a
                            // signal of 1.5 now and 5 six rows ahead enters a game phase, but 1.5
                            // now and 20 six rows ahead does not.
                            if (!((signal > game_phase_signal_detection || (!game_find_window) || 
                                ((signal_data_length > (k + signal_lookahead_num_samples)) && 
                                Convert.ToDouble(fgnd_fps_signal_data[k + signal_lookahead_num_samples]["signal"]) > non_game_phase_signal_threshold)) ||
                                ((fps > 0) && game_phase_fps_threshold > 0 && fps > game_phase_fps_threshold) ))
                            {
                                // The closing non-game phase is reported only if more than two
                                // rows passed since it began and it lasted over
                                // min_game_session_duration_secs; shorter stretches are dropped
                                // without a record.
                                if (game_strt_idx + 2 < i)
                                {
                                    //check if this is not a blip sample
                                    game_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[i]["measurement_time"]);
                                    if (game_start_ts.Subtract(global_start_ts).TotalSeconds > this.min_game_session_duration_secs)
                                    {
                                        BuildFpsSessions(ref fps_reports, current_mode, fgnd_data, global_start_ts,
                                                        (int)game_start_ts.Subtract(global_start_ts).TotalSeconds,
                                                        fgnd_fps_data);
                                    }
                                }

                                // The next phase starts at the row after i, so row i belongs to
                                // the phase just closed.
                                global_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[i + 1]["measurement_time"]);
                                game_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[i + 1]["measurement_time"]);
                                game_strt_idx = i;
                                current_mode = Mode.GAMEPHASE;
                                // Skips i += 1, which is why i falls further behind k.
                                continue;
                            }
                        }
                        i += 1;

                    }
                    else if (current_mode == Mode.GAMEPHASE)
                    {
                        // Stays in the game phase while the current signal is at most
                        // non_game_phase_signal_threshold and the look-ahead row is not above it;
                        // a spike in either one ends the phase.
                        if (signal <= non_game_phase_signal_threshold &&
                            !(signal_data_length > (k + signal_lookahead_num_samples) &&
                                Convert.ToDouble(fgnd_fps_signal_data[k + signal_lookahead_num_samples]["signal"]) > non_game_phase_signal_threshold))
                        {
                            i += 1;
                            continue;
                        }
                        else
                        {
                            // Unlike the non-game branch, no row-count check is made here; only
                            // the duration test decides whether the game phase is reported.
                            game_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[i]["measurement_time"]);
                            if (game_start_ts.Subtract(global_start_ts).TotalSeconds > this.min_game_session_duration_secs)
                            {
                                BuildFpsSessions(ref fps_reports, current_mode, fgnd_data, global_start_ts,
                                                (int)game_start_ts.Subtract(global_start_ts).TotalSeconds,
                                                fgnd_fps_data);
                            }
                            
                            global_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[i + 1]["measurement_time"]);
                            game_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[i + 1]["measurement_time"]);
                            current_mode = Mode.NON_GAMEPHASE;
                            i += 1;
                            // Here game_strt_idx is set after i is incremented, whereas the
                            // non-game branch sets it before.
                            game_strt_idx = i;
                        }
                    }
                }


                // Closes the phase still open when the loop ends, using row i as its end, the same
                // duration test, and a row count of at least two instead of more than two.
                game_start_ts = Convert.ToDateTime(fgnd_fps_signal_data[i]["measurement_time"]);
                if (i >= (game_strt_idx + 2))
                {
                    if (game_start_ts.Subtract(global_start_ts).TotalSeconds > this.min_game_session_duration_secs)
                    {
                        BuildFpsSessions(ref fps_reports, current_mode, fgnd_data, global_start_ts,
                                       (int)game_start_ts.Subtract(global_start_ts).TotalSeconds,
                                       fgnd_fps_data);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one session row that covers start_session_ts plus Totalseconds and copies the
        /// application fields from the foreground row. It then fills count, average, maximum and
        /// histogram from the FPS rows in that span. The row is added only if it has at least
        /// min_samples_to_log_session samples. With samples 8, 30, 250 and 450, bins 0, 5, 39 and
        /// 41 each get 1, avg_fps is 738 / 4 = 184.5 and max_val is 450.
        /// </summary>
        private void BuildFpsSessions(ref DataTable fps_reports, Mode FpsMode, DataRow fgnd_dat, DateTime start_session_ts, int
                                        Totalseconds, DataRow[] fgnd_fps_data)
        {
            DataRow row = fps_reports.NewRow();
            row["ts"] = start_session_ts.ToString("yyyy-MM-dd HH:mm:ss");
            row["duration"] = Totalseconds;
            row["pid"] = fgnd_dat["private_data"];
            row["proc_name"] = fgnd_dat["ForegroundAppName"];
            row["display"] = fgnd_dat["DisplayName"];
            row["window_width"] = fgnd_dat["Window_width"];
            row["window_height"] = fgnd_dat["Window_height"];
            row["desktopsize"] = fgnd_dat["DesktopSurfacePixel"];
            row["mode"] = FpsMode;
            // Replaced by the real sample count below when the row is kept.
            row["nrs"] = 0;
            // bin
            int[] bin = new int[NumBins];
            int nrs = 0;
            double max_val = 0;
            double sum = 0;
            int binIndexOffset = 0;
            int firstOverflowBin = 0;
            double val;

            // Totalseconds was truncated to whole seconds, so this end can be up to a second
            // before the phase's last signal row.
            DateTime end_session_ts = start_session_ts.AddSeconds(Totalseconds);

            // binIndexOffset is 10 / 5 - 1 = 1. It is subtracted from val / BinSize so that the
            // lowest in-range value, 10 fps, lands at index 1, right after the below-range bin 0.
            binIndexOffset = lb_fps / BinSize - 1;// Negative value => index needed
            // firstOverflowBin is 200 / 5 - 1 = 39, the first index after the last in-range bin.
            // The three overflow bins are firstOverflowBin, firstOverflowBin + 1 and
            // firstOverflowBin + 2, which is 41 = NumBins - 1.
            firstOverflowBin = ub_fps / BinSize - binIndexOffset;
           
            //Extacting Frames
            string timerange = String.Format("measurement_time >= '{0}' and measurement_time <= '{1}'",start_session_ts,end_session_ts);

            // Selects by timestamp, with both ends included, from the interval's FPS rows; this is
            // separate from the positional FPS lookup in detect_game_sessions.
            DataRow[] ResultsRows = (from p in fgnd_fps_data.AsEnumerable() select p).Where(r => r.Field<DateTime>("measurement_time") >= start_session_ts && r.Field<DateTime>("measurement_time") <= end_session_ts ).ToArray();

            nrs = ResultsRows.Count();

            // Below the minimum (3 by default), the new row is never added to the table.
            if (nrs < this.min_samples_to_log_session)
            {
                //Don't log session
            }
            else
            {
                for (int i = 0; i < nrs; i++)
                {
                    val = Convert.ToDouble(ResultsRows[i]["fps"]);

                    sum += val;
                    if (max_val < val)
                    {
                        max_val = val;
                    }

                    // Values of 0 or below fall into no bin but still count in nrs and in the sum.
                    if (val > 0 && val < lb_fps)
                    {// used for detection icon on fps
                        bin[0] += 1;
                    }
                    else if (val >= lb_fps && val < ub_fps)
                    {
                        // Example: 57.3 fps gives (int)(57.3 / 5) - 1 = 11 - 1 = 10. Values just
                        // under ub_fps, such as 199.9, give 39 - 1 = 38, so this branch never
                        // reaches firstOverflowBin.
                        bin[(int)(val / BinSize) - binIndexOffset] += 1;
                    }
                    else if (val >= ub_fps && val <= 300)
                    {
                        // Covers 200 to 300 inclusive; the next two bins cover above 300 up to
                        // 400, then above 400.
                        bin[firstOverflowBin] += 1;
                    }
                    else if (val > 300 && val <= 400)
                    {
                        bin[firstOverflowBin + 1] += 1;
                    }
                    else if (val > 400)
                    {
                        bin[firstOverflowBin + 2] += 1;
                    }
                }

                // With the default minimum of 3, nrs is never 0 here.
                float avg_fps = ((float)sum) / nrs;
                row["nrs"] = nrs;
                row["avg_fps"] = avg_fps;
                // Column names Bin_0 to Bin_41 must match those BuildFpsTable added.
                for (int i = 0; i < NumBins; i++)
                {
                    string columnName = "Bin_" + i;
                    row[columnName] = bin[i];
                }
                row["max_val"] = max_val;
                fps_reports.Rows.Add(row);
            }

            
        }

        // Build the DataTable to log the ATL reports sent for analysis
        private DataTable BuildFpsTable(int NumBins)
        {
            // Column names must match the keys BuildFpsSessions writes; Execute passes the NumBins
            // field, which also sizes the bin array there, so the Bin_ columns line up one to one
            // with the bins.
            DataTable fps = new DataTable();
            fps.Columns.Add("ts", typeof(string));
            fps.Columns.Add("duration", typeof(int));
            fps.Columns.Add("pid", typeof(int));
            fps.Columns.Add("proc_name", typeof(string));
            fps.Columns.Add("display", typeof(string));
            fps.Columns.Add("window_width", typeof(Int16));
            fps.Columns.Add("window_height", typeof(Int16));
            fps.Columns.Add("desktopsize", typeof(int));
            fps.Columns.Add("mode", typeof(Int16));
            fps.Columns.Add("nrs", typeof(int));
            fps.Columns.Add("avg_fps", typeof(float));
            // bin index
            for (int i = 0; i < NumBins; i++)
            {
                string val = "Bin_" + i;
                fps.Columns.Add(val, typeof(int));
            }
            // The max_val column is Int16, so the stored value is limited to 32 767.
            fps.Columns.Add("max_val", typeof(Int16));
            return fps;
        }

        //Update the FPS Analyzer Configuraion from the policy
        private void IntializeFpsConfig()
        {
            // Runs at the start of every Execute; without a policy or FpsConfig, the current field
            // values stay.
            if (PolicyManager.Instance.Policy != null && PolicyManager.Instance.Policy.FpsConfig != null)
            {
                // These three thresholds are copied without range checks, unlike
                // signal_lookahead_num_samples and min_time_ms_fgnd_app.
                non_game_phase_signal_threshold = PolicyManager.Instance.Policy.FpsConfig.non_game_phase_signal_threshold;
                game_phase_fps_threshold = PolicyManager.Instance.Policy.FpsConfig.game_phase_fps_threshold;

                // A negative look-ahead is ignored; 0 makes the look-ahead row the current row.
                if (PolicyManager.Instance.Policy.FpsConfig.signal_lookahead_num_samples >= 0)
                    signal_lookahead_num_samples = PolicyManager.Instance.Policy.FpsConfig.signal_lookahead_num_samples;

                game_phase_signal_detection = PolicyManager.Instance.Policy.FpsConfig.game_phase_signal_detection;

                // Only a positive value replaces the current minimum foreground duration.
                if (PolicyManager.Instance.Policy.FpsConfig.min_time_ms_fgnd_app > 0)
                {
                    min_time_ms_fgnd_app = PolicyManager.Instance.Policy.FpsConfig.min_time_ms_fgnd_app;
                }
            }
        }
    }
}
