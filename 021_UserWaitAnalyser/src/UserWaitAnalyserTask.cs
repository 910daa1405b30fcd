/*
 * Reads mouse cursor state, foreground application and OS performance samples from the collector
 * database and turns them into three delimiter-separated .V8 output files: long application-start
 * episodes, long wait episodes with the surrounding system load, and per-day totals for each
 * cursor state. Execute drives everything in a fixed order: it loads the samples, sorts them into
 * shared per-kind lists, converts the cursor samples into a timestamp-keyed dictionary of timed
 * states, and then each later step reads that dictionary. The helper lookups all scan the shared
 * lists and dictionary filled earlier in the same Execute call, so they give meaningful results
 * only after the partition and getRelevantMouseEvents have run. When a result list is empty, an
 * ATL message is logged in place of its file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using Intel.DCA.Common;

using AnalyzerTask;

namespace UserWaitAnalyser
{
    /// <summary>
    /// Analyzer task whose state lives in instance fields that Execute fills and its private
    /// helpers read; the sample lists and dictionaries are never cleared in this class.
    /// </summary>
    public class UserWaitAnalyserTask : AnalyzerTaskBase
    {

        /// <summary>
        /// Task identifier handed to the base constructor.
        /// </summary>
        public const string ID = "UserWaitAnalyserTask";

        // output file name prefixes, followed by a time stamp
        public const string appstart_outputfn_prefix = "V8APPSTART";
        /// <summary>
        /// Each writer upper-cases its prefix and appends '_' plus a local time stamp to build the
        /// file name.
        /// </summary>
        public const string wait_outputfn_prefix = "V8WAIT";
        public const string mcursorfn_prefix = "V8MOUSECURS";


        /// <summary>
        /// Extension added to every output file name, so names take the form
        /// PREFIX_&lt;yyyy-MM-dd-H-mm-ss&gt;.V8.
        /// </summary>
        internal static readonly string WRITE_V8_EXT = ".V8";
        /// <summary>
        /// Format for every timestamp column in the .V8 files; it uses 24-hour time at second
        /// precision, so milliseconds of event times do not reach the output.
        /// </summary>
        internal static readonly string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss";


        /// <summary>
        /// Used only to read the row header; Execute opens and closes it around that single call.
        /// </summary>
        DBQueryEngine new_db_engine = new DBQueryEngine();
        /// <summary>
        /// Header text from GetV8RowHeader; every output line starts with it, followed by
        /// delimChar.
        /// </summary>
        string headerV8 = "";
        /// <summary>
        /// Field separator for all output lines; each field, including the last one, is followed by
        /// it.
        /// </summary>
        char delimChar = '\x01';
        /// <summary>
        /// Result lists: the first two are allocated in Execute only when samples exist, and the
        /// third is returned by getDailyMouseStatesSummary.
        /// </summary>
        List<AppStartingStateEvent> appstarts_dataset = null;
        List<WaitStateEvent> longwaits_dataset = null;
        List<stateSummaryByDay> statebyday_dataset = null;

        //datastructures used for mouse state related to app start
        List<SampleData> mouseCursorStateAndRelatedSamples = new List<SampleData>();
        /// <summary>
        /// Samples that carry the fgapp metric; getNextSeenFgApp searches them in list order.
        /// </summary>
        List<SampleData> foregroundSamplesOnly = new List<SampleData>();
        /// <summary>
        /// Every cursor sample turned into a timed state, keyed by its timestamp. A timestamp can
        /// appear only once, and the values are shared objects that later steps update in place.
        /// </summary>
        internal Dictionary<DateTime, AppStartingStateEvent> allMouseEventsWithDuration = null;
        /// <summary>
        /// APPSTARTING entries above appStartingStateMin with a foreground app looked up; it holds
        /// the same event objects as allMouseEventsWithDuration.
        /// </summary>
        internal Dictionary<DateTime, AppStartingStateEvent> longMouseEventsWithDuration = null;

        // a list to hold OS and perfmon stats used for wait states
        // this list of samples contains metrics - cpuload, pagefault, disk and network rate
        List<SampleData> osPerfMetricsOnly = new List<SampleData>();

        // added parameters that user can configure for analysis
        public int allowableStateGapTime = 500;
        /// <summary>
        /// Milliseconds an APPSTARTING state must exceed to count as an app start; the test is
        /// strict greater-than, so exactly 1000 ms does not qualify.
        /// </summary>
        public int appStartingStateMin = 1000;
        /// <summary>
        /// Milliseconds an OTHER state must exceed before the launched app is taken as ready to
        /// use.
        /// </summary>
        public int otherStateStabilityMin = 5000;

        /// <summary>
        /// Milliseconds after an app start within which a foreground app sample is searched.
        /// </summary>
        public int maxAppStartTime = 20000;

        /// <summary>
        /// Milliseconds a WAIT state must exceed to be reported as a long wait.
        /// </summary>
        public int longWaitTime = 1000;


        /// <summary>
        /// Allocates the two mouse event dictionaries; the sample lists come from their field
        /// initializers, so every collection except the three result lists is ready before Execute.
        /// </summary>
        public UserWaitAnalyserTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
            allMouseEventsWithDuration = new Dictionary<DateTime, AppStartingStateEvent>();
            longMouseEventsWithDuration = new Dictionary<DateTime, AppStartingStateEvent>();
        }

        /// <summary>
        /// Each step reads collections filled by the step before it: query, partition, timed
        /// states, app-start enrichment, long-wait statistics, then writing the three outputs.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
        

            DIRECT_DB_ACCESS dda = new DIRECT_DB_ACCESS();
            Intel.DCA.Common.MetricsList perfmonList = new Intel.DCA.Common.MetricsList();

            // The output files are written to this same collector data folder.
            string dbfile = Path.Combine(options.CollectorDataLocation, options.IdcDatabaseFilename);

            // Selects the metric groups GetSampleData returns; the partition below can only find
            // metric_ids that these groups supply.
            perfmonList.Add_MouseUxIconState();
            perfmonList.Add_ForgroundApp();
            perfmonList.Add_SystemPowerStat();
            perfmonList.Add_PerfmonCounters();
            perfmonList.Add_UserEventData();
            perfmonList.Add_DBSessionData();

            // InitDBConnection must come before GetV8RowHeader, and the connection is closed
            // before the sample query, which takes the file path on its own.
            new_db_engine.InitDBConnection(dbfile, options.Logger);
            new_db_engine.GetV8RowHeader(options.SystemGuid, out headerV8, delimChar);
            new_db_engine.CloseDBConnection();
            List<SampleData> sdList = dda.GetSampleData(dbfile, options.Logger, perfmonList);


            // With no samples nothing is written; appstarts_dataset and longwaits_dataset stay
            // null and only a debug log and an ATL message result.
            if (sdList == null || sdList.Count == 0)
            {
                options.Logger.Log(SvcLogger.LogLevel.debug, "Data is not found in DB file ");

                // dump to Atl message file
                LogAtlMessage(SvcLogger.LogLevel.debug, SvcLogger.AtlErrorCodes.E_NO_INPUT_DATA, "No USER_WAIT data to process - DB query returned empty result", "");
            }
            else
            {
                if (sdList.Count > 0)
                {
                    appstarts_dataset = new List<AppStartingStateEvent>();
                    longwaits_dataset = new List<WaitStateEvent>();
                }

                // Sorts each sample into up to three lists by the metrics it carries. A sample is
                // appended once for every matching metric, so one holding both mouse_icon_state
                // and mouse_cursor_speed lands in mouseCursorStateAndRelatedSamples twice.
                foreach (SampleData sd in sdList)
                {
                    foreach (MetricData md in sd.Metrics)
                    {
                        if ((md.metric_id == MetricsMap.metrics.mouse_icon_state) ||
                            (md.metric_id == MetricsMap.metrics.mouse_icon_state_code)  ||
                           ( md.metric_id == MetricsMap.metrics.mouse_button_pressed) ||
                           ( md.metric_id == MetricsMap.metrics.mouse_cursor_speed) )

                        {
                            mouseCursorStateAndRelatedSamples.Add(sd);
                        }

                        if (md.metric_id == MetricsMap.metrics.fgapp)
                            foregroundSamplesOnly.Add(sd);

                        // a list to hold OS and perfmon stats used for wait states
                        if ((md.metric_id == MetricsMap.metrics.processor_time_utilization) ||
                            (md.metric_id == MetricsMap.metrics.pagefault_rate) ||
                             (md.metric_id == MetricsMap.metrics.disk_idle_time) ||
                           (md.metric_id == MetricsMap.metrics.network_bytes_total_perSec))
                        {
                            osPerfMetricsOnly.Add(sd);
                        }
                    }
                }

                // Must run after the partition: it turns the cursor samples into
                // allMouseEventsWithDuration, which every step below reads.
                getRelevantMouseEvents(mouseCursorStateAndRelatedSamples);
                // For each APPSTARTING state longer than appStartingStateMin, attaches the first
                // non-explorer foreground app seen within maxAppStartTime. If none is found the
                // name is empty; the event still enters longMouseEventsWithDuration but is later
                // left out of the app-start output.
                foreach (KeyValuePair<DateTime, AppStartingStateEvent> keyvaluepair in allMouseEventsWithDuration)
                {
                    if ((keyvaluepair.Value.mouseState == "APPSTARTING") && (keyvaluepair.Value.duration > appStartingStateMin))
                    {
                        appStartedInfo ai = getNextSeenFgApp(keyvaluepair.Key);
                        keyvaluepair.Value.fgAppExeName = ai.exeName;
                        longMouseEventsWithDuration.Add(keyvaluepair.Key, keyvaluepair.Value);
                    }
                }

                // delve into longmouseevents 
                if (longMouseEventsWithDuration != null)
                {
                    // For each long app start, the launch ends at the next OTHER state lasting
                    // over otherStateStabilityMin. Example: APPSTARTING at t for 1500 ms, WAIT at
                    // t+1.5 s for 2000 ms, then OTHER at t+3.5 s for 6000 ms give a ready time of
                    // t+3.5 s, accMouseAppStart 1500 and accMouseWait 2000.
                    foreach (KeyValuePair<DateTime, AppStartingStateEvent> keyvaluepair in longMouseEventsWithDuration)
                    {
                        if (keyvaluepair.Value.mouseState == "APPSTARTING")
                        {
                            DateTime appLaunchedAt = keyvaluepair.Key;
                            DateTime appReadyToUseTime = getNextStableOtherState(keyvaluepair.Key);
                            // getNextStableOtherState returns default(DateTime) when no stable
                            // OTHER state follows, so this test fails and the two accumulated
                            // fields are not set for that event.
                            if (appReadyToUseTime > appLaunchedAt)
                            {
                                // Half-open range: the launching state itself is included, and the
                                // stable OTHER state that ends the launch is not.
                                IEnumerable<KeyValuePair<DateTime, AppStartingStateEvent>> rangedMouseEvents =
                                    allMouseEventsWithDuration.Where(k => k.Key >= appLaunchedAt && k.Key < appReadyToUseTime);

                                double accMouseWait = 0;
                                double accMouseAppStart = 0;

                                if (rangedMouseEvents != null)
                                {
                                    foreach (KeyValuePair<DateTime, AppStartingStateEvent> kp in rangedMouseEvents)
                                    {
                                        if (kp.Value.mouseState == "APPSTARTING")
                                            accMouseAppStart += kp.Value.duration;
                                        if (kp.Value.mouseState == "WAIT")
                                            accMouseWait += kp.Value.duration;

                                    }
                                }

                                // Written into the shared event object, so the values appear in
                                // appstarts_dataset when it is built from
                                // allMouseEventsWithDuration below.
                                keyvaluepair.Value.appLaunchAppStartingState = accMouseAppStart;
                                keyvaluepair.Value.appLaunchWaitState = accMouseWait;
                                keyvaluepair.Value.eventTime = appLaunchedAt;
                            }
                        }
                    }
                }

                // cross reference two data sets to arrive at long wait staes

                if (osPerfMetricsOnly.Count() > 0)
                {
                    // Builds one WaitStateEvent per WAIT state longer than longWaitTime, holding
                    // the min, mean and max of four OS metrics before the wait and from the wait
                    // on.
                    foreach (KeyValuePair<DateTime, AppStartingStateEvent> keyvaluepair in allMouseEventsWithDuration)
                    {
                        // s selects a 20-second window ending at the wait; n is the minimum length
                        // in seconds of the window starting at the wait.
                        int s = -20;
                        int n = 10;

                        if ((keyvaluepair.Value.mouseState == "WAIT") && (keyvaluepair.Value.duration > longWaitTime))
                        {
                            WaitStateEvent we = new WaitStateEvent();
                            we.ts = keyvaluepair.Key;
                            we.wait_msecs = keyvaluepair.Value.duration;
                            // compute stats for the 20 seconds before the wait and for the wait itself (at least 10 seconds)

                            perfmonStats cpuload_bwait = getOsPerfStatsForTimeRange(keyvaluepair.Key, MetricsMap.metrics.processor_time_utilization, s);
                            perfmonStats pagefault_bwait = getOsPerfStatsForTimeRange(keyvaluepair.Key, MetricsMap.metrics.pagefault_rate, s);
                            perfmonStats diskactivity_bwait = getOsPerfStatsForTimeRange(keyvaluepair.Key, MetricsMap.metrics.disk_idle_time, s);
                            perfmonStats networkact_bwait = getOsPerfStatsForTimeRange(keyvaluepair.Key, MetricsMap.metrics.network_bytes_total_perSec, s);


                             // Window length is the wait in whole seconds, at least n. Example: a
                             // 15500 ms wait gives Max(10, 15.5) = 15.5, cast to 15 seconds; a
                             // 3000 ms wait gives 10 seconds.
                             perfmonStats cpuload_await = getOsPerfStatsForTimeRange(keyvaluepair.Key, MetricsMap.metrics.processor_time_utilization, (int)Math.Max(n, keyvaluepair.Value.duration/1000));
                            perfmonStats pagefault_await = getOsPerfStatsForTimeRange(keyvaluepair.Key, MetricsMap.metrics.pagefault_rate, (int)Math.Max(n, keyvaluepair.Value.duration/1000));
                            perfmonStats diskactivity_await = getOsPerfStatsForTimeRange(keyvaluepair.Key, MetricsMap.metrics.disk_idle_time, (int)Math.Max(n,keyvaluepair.Value.duration/1000));
                            perfmonStats networkact_await = getOsPerfStatsForTimeRange(keyvaluepair.Key, MetricsMap.metrics.network_bytes_total_perSec, (int)Math.Max(n,keyvaluepair.Value.duration/1000));
                            
                            // A window with no samples of a metric leaves its perfmonStats at
                            // zero, so a zero here can mean either no activity or no data.
                            we.before_cpuutil_mean = cpuload_bwait.average;
                            we.before_cpuutil_min = cpuload_bwait.min;
                            we.before_cpuutil_max = cpuload_bwait.max;
                            we.before_hardpf_mean = pagefault_bwait.average;
                            we.before_hardpf_min = pagefault_bwait.min;
                            we.before_hardpf_max = pagefault_bwait.max;
                            we.before_diskutil_mean = diskactivity_bwait.average;
                            we.before_diskutil_min = diskactivity_bwait.min;
                            we.before_diskutil_max = diskactivity_bwait.max;
                            we.before_networkutil_mean = networkact_bwait.average;
                            we.before_netkworkutil_min = networkact_bwait.min;
                            we.before_networkutil_max = networkact_bwait.max;

                            we.after_cpuutil_mean = cpuload_await.average;
                            we.after_cpuutil_min = cpuload_await.min;
                            we.after_cpuutil_max = cpuload_await.max;
                            we.after_hardpf_mean = pagefault_await.average;
                            we.after_hardpf_min = pagefault_await.min;
                            we.after_hardpf_max = pagefault_await.max;
                            we.after_diskutil_mean = diskactivity_await.average;
                            we.after_diskutil_min = diskactivity_await.min;
                            we.after_diskutil_max = diskactivity_await.max;
                            we.after_networkutil_mean = networkact_await.average;
                            we.after_netkworkutil_min = networkact_await.min;
                            we.after_networkutil_max = networkact_await.max;

                            longwaits_dataset.Add(we);
                        }

                    }
                }
                else
                {
                    // Without OS metrics no wait events are built, so longwaits_dataset stays
                    // empty and the wait file is replaced by an ATL message further down.
                    options.Logger.Log(SvcLogger.LogLevel.warn, "No OSIL metrics found to associate with long wait events");
                    // dump to Atl message file
                    LogAtlMessage(SvcLogger.LogLevel.warn, SvcLogger.AtlErrorCodes.E_NO_INPUT_DATA, "No OSIL metrics found in DB", "");
                }


                // create output streams 


                foreach (KeyValuePair<DateTime, AppStartingStateEvent> keyval in allMouseEventsWithDuration)
                {
                    // App-start output keeps only events that received a foreground app name; the
                    // duration test repeats the selection that filled longMouseEventsWithDuration.
                    if ((keyval.Value.mouseState == "APPSTARTING") &&
                        (keyval.Value.duration > appStartingStateMin) &&
                        (!String.IsNullOrEmpty(keyval.Value.fgAppExeName)))
                        appstarts_dataset.Add(keyval.Value);
                }
                // Each output is written only when its list has rows; otherwise an
                // E_NO_OUTPUT_DATA message names the prefix of the skipped file.
                if (appstarts_dataset.Count > 0)
                    log_appstart_data(appstarts_dataset, options);
                else
                {
                    // dump to Atl message file
                    LogAtlMessage(SvcLogger.LogLevel.debug, SvcLogger.AtlErrorCodes.E_NO_OUTPUT_DATA, "No Mouse APPSTART states were extracted from raw data", appstart_outputfn_prefix);
                }

                if (longwaits_dataset.Count > 0)
                    log_waitevent_data(longwaits_dataset, options);
                else
                {

                    // dump to Atl message file
                    LogAtlMessage(SvcLogger.LogLevel.debug, SvcLogger.AtlErrorCodes.E_NO_OUTPUT_DATA, "No mouse WAIT states were extracted from raw data", wait_outputfn_prefix);
                }

                // Daily totals cover every timed state, not only the long ones selected above.
                statebyday_dataset = getDailyMouseStatesSummary(options);

                if (statebyday_dataset.Count > 0)
                    log_statebyday_dataset(statebyday_dataset, options);
                else
                {
                    // dump to Atl message file
                    LogAtlMessage(SvcLogger.LogLevel.debug, SvcLogger.AtlErrorCodes.E_NO_OUTPUT_DATA, "No information for daily mouse state summary was extracted", mcursorfn_prefix);
                }
            }
        }

        /// <summary>
        /// Collects every value of one metric from OS samples whose timestamp lies in the window,
        /// then returns their mean, min and max. A negative seconds value puts the window before
        /// dateTime and a positive one after it, with both ends inclusive. Example: dateTime
        /// 10:00:30 with seconds -20 covers 10:00:10 through 10:00:30.
        /// </summary>
        private perfmonStats getOsPerfStatsForTimeRange(DateTime dateTime, MetricsMap.metrics metrics, int seconds)
        {
            List<double> valueList = new List<double>();
            List<SampleData> selectRows = new List<SampleData>();

            DateTime startTime = new DateTime();
            DateTime endTime = new DateTime();

            if (seconds >= 0)
            {
                startTime = dateTime;
                endTime = dateTime.AddSeconds((double)seconds);
            }
            else
            {
                startTime = dateTime.AddSeconds((double)seconds);
                endTime = dateTime;
            }

            // Linear scan over all OS samples on each call; Execute makes eight such calls per
            // long wait.
            foreach (SampleData sd in this.osPerfMetricsOnly)
            {
                if ((sd.MEASUREMENT_TIMESTAMP >= startTime) &&
                      (sd.MEASUREMENT_TIMESTAMP <= endTime))
                {
                    selectRows.Add(sd);
                }
            }

            foreach (SampleData selSd in selectRows)
            {
                foreach (MetricData md in selSd.Metrics)
                {
                    if (md.metric_id == metrics)
                    {
                        valueList.Add(md.dval);
                    }
                }
            }

            perfmonStats s = new perfmonStats();
            // With no values the struct keeps its default zeros, since Average, Max and Min throw
            // on an empty sequence.
            if (valueList.Count > 0)
            {
                s.average = valueList.Average();
                s.max = valueList.Max();
                s.min = valueList.Min();
            }

            return s;
        }

        /// <summary>
        /// Returns one row per calendar date found among the timed-state keys, with the summed
        /// durations of APPSTARTING, WAIT and OTHER for that date; CUTOFF and other state names are
        /// not totalled.
        /// </summary>
        private List<stateSummaryByDay> getDailyMouseStatesSummary(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            List<stateSummaryByDay> summaryList = new List<stateSummaryByDay>();
            // Uses the key's Date, so the time of day is dropped and each state counts toward the
            // date it started on, even if it runs past midnight.
            List<DateTime> uniqueDaysList = allMouseEventsWithDuration.Select(x => x.Key.Date).Distinct().ToList<DateTime>();
            foreach (DateTime day in uniqueDaysList)
            {
                stateSummaryByDay sd = new stateSummaryByDay();
                sd.dt = day;
                sd.total_appstart_time_secs = getStateTotalByDate("APPSTARTING", day);
                sd.total_wait_time_secs = getStateTotalByDate("WAIT", day);
                sd.total_other_time_secs = getStateTotalByDate("OTHER", day);
                summaryList.Add(sd);

            }
            return summaryList;
        }

        /// <summary>
        /// Sums the durations of all timed states with this name that start on the given date.
        /// Durations come from getNextMouseStateTimeElapsed, so the total is in milliseconds; for
        /// example a 1500 ms and a 2500 ms WAIT on one date give 4000.
        /// </summary>
        private double getStateTotalByDate(string state, DateTime day)
        {
            double stateValueMS = 0;
            DateTime mouseEventDay;

            foreach (KeyValuePair<DateTime, AppStartingStateEvent> kp in allMouseEventsWithDuration)
            {
                mouseEventDay = kp.Key.Date;
                if ((day == mouseEventDay) && (kp.Value.mouseState == state))
                {
                    stateValueMS = stateValueMS + kp.Value.duration;
                }
            }
            return stateValueMS;
        }

        // helper functions that process the data and send it back in a understandable format

        public struct appStartedInfo
        {
            /// <summary>
            /// Filled by getNextSeenFgApp; exeName is empty and pid zero when no foreground app was
            /// found.
            /// </summary>
            public string exeName;
            public UInt64 pid;
            public DateTime appLaunchedTime;
        }

        /// <summary>
        /// Window statistics from getOsPerfStatsForTimeRange; all three are zero when the window
        /// held no values.
        /// </summary>
        public struct perfmonStats
        {
            public double average;
            public double min;
            public double max;
        }

        /// <summary>
        /// Finds the first sample in foregroundSamplesOnly, in list order, strictly between
        /// startTime and startTime plus maxAppStartTime whose metrics hold no string value starting
        /// with explorer.exe. Example: with the default 20000 ms and a start at 10:00:00, samples
        /// after 10:00:00 and before 10:00:20 are candidates.
        /// </summary>
        private appStartedInfo getNextSeenFgApp(DateTime startTime)
        {
            appStartedInfo ai = new appStartedInfo();

            // look for the first foreground app, other than explorer, seen within the maximum app start time
            SampleData fgAppSample = foregroundSamplesOnly.FirstOrDefault(i => (i.MEASUREMENT_TIMESTAMP > startTime) &&
                                                                               (i.MEASUREMENT_TIMESTAMP < startTime.AddMilliseconds((double)maxAppStartTime)) &&
                                                                               (i.Metrics.FirstOrDefault(j => j.sval.StartsWith("explorer.exe")) == null));

            if (fgAppSample != null)
            {
                // Every sample in foregroundSamplesOnly was added because it carries fgapp, so
                // this lookup finds that metric; its pd value becomes the pid.
                MetricData md = fgAppSample.Metrics.FirstOrDefault(i => i.metric_id == MetricsMap.metrics.fgapp);
                ai.exeName = md.sval;
                ai.pid = System.Convert.ToUInt64(md.pd);
                ai.appLaunchedTime = startTime;
            }
            else
            {
                ai.exeName = "";
                ai.pid = 0;
            }

            return ai;
        }

        /// <summary>
        /// Returns the key of the first entry, in dictionary enumeration order, that starts after
        /// the reference time, is OTHER and lasts longer than otherStateStabilityMin; otherwise
        /// default(DateTime), which is earlier than any real timestamp.
        /// </summary>
        private DateTime getNextStableOtherState(DateTime referenceTimstamp)
        {
            DateTime retDate = new DateTime();


            KeyValuePair<DateTime, AppStartingStateEvent> keyPair;




            // FirstOrDefault over key/value pairs yields a pair with a null Value when nothing
            // matches, which the next line tests.
            keyPair = allMouseEventsWithDuration.FirstOrDefault(i => (i.Key > referenceTimstamp) && (i.Value.mouseState == "OTHER") && (i.Value.duration > this.otherStateStabilityMin));
            if (keyPair.Value != null) retDate = keyPair.Key;



            return retDate;
        }


        /// <summary>
        /// A cursor state lasts until the first later sample in mouseCursorStateAndRelatedSamples,
        /// in list order; that is the next sample only when the list is in time order. Example:
        /// samples at 10:00:00.000 and 10:00:01.500 give 1500 ms to the first. The last sample has
        /// no later one and gets 0.
        /// </summary>
        private double getNextMouseStateTimeElapsed(DateTime referenceTimstamp)
        {
            TimeSpan elapsedTime = new TimeSpan();
            // Strict greater-than skips samples with the same timestamp, including a repeated copy
            // of the reference sample.
            SampleData sample = mouseCursorStateAndRelatedSamples.FirstOrDefault(i => (i.MEASUREMENT_TIMESTAMP > referenceTimstamp));

            if (sample != null)
            {
                DateTime nextSampleTime = sample.MEASUREMENT_TIMESTAMP;
                elapsedTime = nextSampleTime - referenceTimstamp;

                return elapsedTime.TotalMilliseconds;
            }
            else
                return 0;
        }

        /// <summary>
        /// Turns each cursor sample into a timed state keyed by its timestamp. Samples without
        /// mouse_icon_state, such as ones holding only button or speed metrics, get the state
        /// CUTOFF.
        /// </summary>
        private void getRelevantMouseEvents(List<SampleData> sampleData)
        {
            foreach (SampleData sd in sampleData)
            {
                AppStartingStateEvent appstatestart = new AppStartingStateEvent();
                MetricData md = sd.Metrics.FirstOrDefault(i => i.metric_id == MetricsMap.metrics.mouse_icon_state);

                if (md != null)
                    appstatestart.mouseState = md.sval;
                else
                    appstatestart.mouseState = "CUTOFF";

                appstatestart.duration = getNextMouseStateTimeElapsed(sd.MEASUREMENT_TIMESTAMP);
                appstatestart.eventTime = sd.MEASUREMENT_TIMESTAMP;

                // Dictionary.Add throws on a repeated timestamp; the first entry is kept and the
                // repeat is reported as W_DATA_NOT_CONSISTENT, which happens for each extra copy
                // of a sample the partition in Execute listed more than once.
                try
                {
                    allMouseEventsWithDuration.Add(sd.MEASUREMENT_TIMESTAMP, appstatestart);
                }
                catch (Exception)
                {
                    {
                        // dump to Atl message file
                        LogAtlMessage(SvcLogger.LogLevel.warn, SvcLogger.AtlErrorCodes.W_DATA_NOT_CONSISTENT, "Could not add " + sd + " to mouse events list - timestamp already present", "");
                    }
                }
            }
        }

        /// <summary>
        /// Writes one line per app start: header, start time, foreground exe name, summed
        /// APPSTARTING ms and summed WAIT ms during the launch. An existing file of the same name
        /// is deleted first, and if that fails nothing is written.
        /// </summary>
        private void log_appstart_data(List<AppStartingStateEvent> uw_dataset, AnalyzerTaskExecutionOptions options)
        {
            // The name uses local time to the second with an unpadded hour, so two writes with the
            // same prefix within one second target the same name.
            string outputFileNameConst = appstart_outputfn_prefix.ToUpper() + '_' + string.Format("{0:yyyy-MM-dd-H-mm-ss}", DateTime.Now);
            string outputfilename = options.CollectorDataLocation + "\\" + outputFileNameConst + WRITE_V8_EXT;
            StreamWriter outFile = null;
            if (File.Exists(outputfilename) == true)
            {
                options.Logger.Log(SvcLogger.LogLevel.debug, "File already exists. Overwriting ");
                try
                {
                    File.Delete(outputfilename);
                }
                catch (Exception e)
                {
                    options.Logger.Log(SvcLogger.LogLevel.error, "couldnt delete existing UW data file" + e.ToString());
                    return;
                }
            }

            try
            {
                // The delete above means OpenOrCreate starts on an empty file; AutoFlush pushes
                // each line out as it is written.
                outFile = new StreamWriter(new FileStream(outputfilename, FileMode.OpenOrCreate, FileAccess.ReadWrite), new UTF8Encoding());
                outFile.AutoFlush = true;
                foreach (AppStartingStateEvent uw in uw_dataset)
                {
                    var line = new StringBuilder();
                    line.Append(headerV8).Append(delimChar);
                    line.Append(uw.eventTime.ToString(DATETIME_FORMAT_ATL)).Append(delimChar);
                    line.Append(uw.fgAppExeName).Append(delimChar);
                    // Doubles are appended in the current culture's number format.
                    line.Append(uw.appLaunchAppStartingState).Append(delimChar);
                    line.Append(uw.appLaunchWaitState).Append(delimChar);
                    outFile.WriteLine(line.ToString());
                }
                outFile.Close();
            }
            catch (Exception e)
            {
                // dump to Atl message file
                LogAtlMessage(SvcLogger.LogLevel.warn, SvcLogger.AtlErrorCodes.E_EXCEPTION, e.ToString(),"" 
                  );
            }
            finally
            {
                // Closes the writer also when an exception stopped the loop part-way.
                if (outFile != null)
                {
                    outFile.Close();
                }
            }
        }

        /// <summary>
        /// Writes one line per long wait: header, start time and wait ms, then mean, min and max of
        /// the CPU, page fault, disk and network values for the window before the wait, followed by
        /// the same twelve for the window from the wait on. Existing files are deleted first, as in
        /// log_appstart_data.
        /// </summary>
        private void log_waitevent_data(List<WaitStateEvent> longWaitStates, AnalyzerTaskExecutionOptions options)
        {
            string outputFileNameConst = wait_outputfn_prefix.ToUpper() + '_' + string.Format("{0:yyyy-MM-dd-H-mm-ss}", DateTime.Now);
            string outputfilename = options.CollectorDataLocation + "\\" + outputFileNameConst + WRITE_V8_EXT;
            StreamWriter outFile = null;
            if (File.Exists(outputfilename) == true)
            {
                options.Logger.Log(SvcLogger.LogLevel.debug, "File already exists. Overwriting ");
                try
                {
                    File.Delete(outputfilename);
                }
                catch (Exception e)
                {
                    options.Logger.Log(SvcLogger.LogLevel.error, "couldnt delete existing wait data file" + e.ToString());
                    return;
                }
            }

            try
            {
                outFile = new StreamWriter(new FileStream(outputfilename, FileMode.OpenOrCreate, FileAccess.ReadWrite), new UTF8Encoding());
                outFile.AutoFlush = true;
                foreach (WaitStateEvent we in longWaitStates)
                {
                    var line = new StringBuilder();
                    line.Append(headerV8).Append(delimChar);
                    line.Append(we.ts.ToString(DATETIME_FORMAT_ATL)).Append(delimChar);
                    line.Append(we.wait_msecs.ToString()).Append(delimChar);
                    line.Append(we.before_cpuutil_mean).Append(delimChar);
                    line.Append(we.before_cpuutil_min).Append(delimChar);
                    line.Append(we.before_cpuutil_max).Append(delimChar);
                    line.Append(we.before_hardpf_mean).Append(delimChar);
                    line.Append(we.before_hardpf_min).Append(delimChar);
                    line.Append(we.before_hardpf_max).Append(delimChar);
                    line.Append(we.before_diskutil_mean).Append(delimChar);
                    line.Append(we.before_diskutil_min).Append(delimChar);
                    line.Append(we.before_diskutil_max).Append(delimChar);
                    line.Append(we.before_networkutil_mean).Append(delimChar);
                    line.Append(we.before_netkworkutil_min).Append(delimChar);
                    line.Append(we.before_networkutil_max).Append(delimChar);

                    line.Append(we.after_cpuutil_mean).Append(delimChar);
                    line.Append(we.after_cpuutil_min).Append(delimChar);
                    line.Append(we.after_cpuutil_max).Append(delimChar);
                    line.Append(we.after_hardpf_mean).Append(delimChar);
                    line.Append(we.after_hardpf_min).Append(delimChar);
                    line.Append(we.after_hardpf_max).Append(delimChar);
                    line.Append(we.after_diskutil_mean).Append(delimChar);
                    line.Append(we.after_diskutil_min).Append(delimChar);
                    line.Append(we.after_diskutil_max).Append(delimChar);
                    line.Append(we.after_networkutil_mean).Append(delimChar);
                    line.Append(we.after_netkworkutil_min).Append(delimChar);
                    line.Append(we.after_networkutil_max).Append(delimChar);

                    outFile.WriteLine(line.ToString());
                }
                outFile.Close();
            }
            catch (System.Exception e1)
            {
                // Errors are logged and reported as an ATL message; the finally block still closes
                // the writer.
                options.Logger.Log(SvcLogger.LogLevel.error, "Failed on UserWaitAnalyzerTask with " + e1.ToString());
                // dump to Atl message file
                LogAtlMessage(SvcLogger.LogLevel.error, SvcLogger.AtlErrorCodes.E_EXCEPTION, "exception occurred while getting WAIT event information", wait_outputfn_prefix );
        
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Close();
                }
            }
        }

        /// <summary>
        /// Writes one line per date: header, the date at midnight in DATETIME_FORMAT_ATL, then the
        /// WAIT, APPSTARTING and OTHER totals in that column order, which differs from the order
        /// getDailyMouseStatesSummary assigns them.
        /// </summary>
        private void log_statebyday_dataset(List<stateSummaryByDay> statebyday_dataset, AnalyzerTaskExecutionOptions options)
        {
            string outputFileNameConst = mcursorfn_prefix.ToUpper() + '_' + string.Format("{0:yyyy-MM-dd-H-mm-ss}", DateTime.Now);
            string outputfilename = options.CollectorDataLocation + "\\" + outputFileNameConst + WRITE_V8_EXT;
            StreamWriter outFile = null;
            if (File.Exists(outputfilename) == true)
            {
                options.Logger.Log(SvcLogger.LogLevel.debug, "File already exists. Overwriting ");
                try
                {
                    File.Delete(outputfilename);
                }
                catch (Exception e)
                {
                    options.Logger.Log(SvcLogger.LogLevel.error, "couldnt delete existing UW data file" + e.ToString());
                    return;
                }
            }

            try
            {
                outFile = new StreamWriter(new FileStream(outputfilename, FileMode.OpenOrCreate, FileAccess.ReadWrite), new UTF8Encoding());
                outFile.AutoFlush = true;
                foreach (stateSummaryByDay uw in statebyday_dataset)
                {
                    var line = new StringBuilder();
                    line.Append(headerV8).Append(delimChar);
                    line.Append(uw.dt.ToString(DATETIME_FORMAT_ATL)).Append(delimChar);
                    line.Append(uw.total_wait_time_secs).Append(delimChar);
                    line.Append(uw.total_appstart_time_secs).Append(delimChar);
                    line.Append(uw.total_other_time_secs).Append(delimChar);
                    outFile.WriteLine(line.ToString());
                }
                outFile.Close();
            }
            catch (System.Exception e1)
            {
                options.Logger.Log(SvcLogger.LogLevel.error, "Failed on UserWaitAnalyzerTask with " + e1.ToString());

                LogAtlMessage(SvcLogger.LogLevel.error, SvcLogger.AtlErrorCodes.E_EXCEPTION, "USERWAIT error creating ouput file", mcursorfn_prefix.ToUpper());
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Close();
                }
            }
        }
    }

}
