/*
 * Reads power-state measurements for system up/down and idle on/off from a query result and turns
 * each into an event that carries its session's open and close times. It then writes two delimited
 * report files, one for up/down events and one for idle events. SystemPowerStat runs the steps in
 * order: ExecuteDBQuery, then Transform, which sorts by measurement time and builds events lazily,
 * then Analyze. Analyze splits the events and hands each set to its report class, which writes one
 * line per event. SystemPowerStat passes its guid and logger to each report, and its warning paths
 * call Logger, so Logger must be set before Transform or Analyze.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using AnalyzerTask;
using Intel.DCA.DBAccessLayer;
using Intel.DCA.DBAccessLayer.DbMainContext;
using Intel.DCA.Common;

namespace Intel.DCA.SystemPowerStateAnalyzerTask
{
    /// <summary>
    /// Kinds of event recognised from the measurement description; Invalid covers any description
    /// that matches none of SystemPowerStat's four constants.
    /// </summary>
    public enum PowerStateEvents {
        Invalid,
        SystemUp,
        SystemDown,
        IdleStart,
        IdleEnd
    }

    /// <summary>
    /// Extra detail for an event, taken by position from the measurement's numeric value: 0 is
    /// Invalid, 1 is Shutdown, and so on through 6, which is Resume.
    /// </summary>
    public enum PowerStateEventDetails {
        Invalid,
        Shutdown,       // shutdown
        OffOther,       // poweroff, reboot, halt, nextboot
        Suspend,        // suspend
        SuspendBoot,    // suspend_boot, suspend_wake
        Bootup,         // bootup, start
        Resume          // resume
    }

    /// <summary>
    /// One power-state measurement joined with the timing of the session it belongs to.
    /// </summary>
    public class SystemPowerStatEvent
    {
        public DateTime OpenTimeUTC { get; private set; }
        public DateTime OpenTimeLocal { get; private set; }
        public DateTime CloseTimeUTC { get; private set; }
        public DateTime CloseTimeLocal { get; private set; }
        public DateTime Timestamp { get; private set; }
        public PowerStateEvents PowerStateEvent { get; private set; }
        public PowerStateEventDetails Details { get; private set; }
        public long SessionId { get; private set; }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException when SessionId has no entry, so the
        /// session of every measurement must be present in sessions.
        /// </summary>
        public SystemPowerStatEvent(Data<long?> data, Dictionary<long, Session> sessions)
        {
            Timestamp = data.MeasurementTime;
            SessionId = data.SessionId;
            PowerStateEvent = GetPowerStateEvent(data);
            Details = GetPowerStateDetails(data);
            OpenTimeUTC = sessions[SessionId].OpenTimeUTC;
            OpenTimeLocal = sessions[SessionId].OpenTimeLocal;
            CloseTimeUTC = sessions[SessionId].CloseTimeUTC;
            CloseTimeLocal = sessions[SessionId].CloseTimeLocal;
        }

        private PowerStateEvents GetPowerStateEvent(Data<long?> data)
        {
            if (data == null)
                return PowerStateEvents.Invalid;
            // Exact, case-sensitive match against the four description constants; any other
            // description yields Invalid.
            switch (data.Description)
            {
                case SystemPowerStat.STR_OS_SSTATE_UP : return PowerStateEvents.SystemUp;
                case SystemPowerStat.STR_OS_SSTATE_DOWN: return PowerStateEvents.SystemDown;
                case SystemPowerStat.STR_OS_IDLE_ON: return PowerStateEvents.IdleStart;
                case SystemPowerStat.STR_OS_IDLE_OFF: return PowerStateEvents.IdleEnd;
            }
            return PowerStateEvents.Invalid;
        }

        private PowerStateEventDetails GetPowerStateDetails(Data<long?> data)
        {
            if (data == null)
                return PowerStateEventDetails.Invalid;
            // Value 4 becomes Suspend and 5 becomes SuspendBoot; a number with no named member
            // stays as that bare number and prints as digits in the report.
            return (PowerStateEventDetails)data.Value;
        }

        /// <summary>
        /// True only for SystemUp and SystemDown; null gives false.
        /// </summary>
        public static bool IsSState(SystemPowerStatEvent data)
        {
            if (data == null)
                return false;
            return (data.PowerStateEvent == PowerStateEvents.SystemUp || data.PowerStateEvent == PowerStateEvents.SystemDown);
        }

        /// <summary>
        /// Same test as IsSState, for IdleStart and IdleEnd.
        /// </summary>
        public static bool IsIdleState(SystemPowerStatEvent data)
        {
            if (data == null)
                return false;
            return (data.PowerStateEvent == PowerStateEvents.IdleStart || data.PowerStateEvent == PowerStateEvents.IdleEnd);
        }
    }

    public class SystemPowerStat
    {
        public const string STR_OS_IDLE_ON = "OS:::IDLE_ON::";
        public const string STR_OS_IDLE_OFF = "OS:::IDLE_OFF::";
        public const string STR_OS_SSTATE_DOWN = "OS:::SSTATE_DOWN::";
        public const string STR_OS_SSTATE_UP = "OS:::SSTATE_UP::";


        /// <summary>
        /// Passed as the query inputs; these are the same strings GetPowerStateEvent matches, so
        /// changing one here changes both what is fetched and how it is classified.
        /// </summary>
        public static string[] SystemPowerStatInputs= { STR_OS_IDLE_ON, STR_OS_IDLE_OFF, STR_OS_SSTATE_DOWN, STR_OS_SSTATE_UP };

        //report data
        public string OutputFolder { get; set; }
        public string DCAGuid { get; set; }
        public SvcLogger Logger { get; set; }

        public DCADBQueryResult ExecuteDBQuery(DCADataContext db, string[] inputs)
        {
            DCADBQuery query = new DCADBQuery(db, inputs);
            return query.ExecuteQuery();
        }
        
        /// <summary>
        /// Returns null after a warning when there is no result or no UnsignedLongData. Otherwise
        /// the sequence is lazy: each enumeration sorts again and builds new event objects, and
        /// Analyze and the reports enumerate it several times.
        /// </summary>
        public IEnumerable<SystemPowerStatEvent> Transform(DCADBQueryResult queryResult )
        {
            if (queryResult == null || queryResult.UnsignedLongData == null) {
                Logger.Log(SvcLogger.LogLevel.Warning, "No query result for SystemPowerStat events");
                return null;
            }
            var data = queryResult.UnsignedLongData.OrderBy(d => d.MeasurementTime).Select(d => new SystemPowerStatEvent(d,queryResult.Sessions));
            return data.AsEnumerable();
        }
        
        private IEnumerable<SystemPowerStatEvent> GetSStates(IEnumerable<SystemPowerStatEvent> data)
        {
            if (data == null) return null;
            // Transform has already sorted by the same time, so this keeps that order while
            // dropping idle events.
            return data.Where(d => SystemPowerStatEvent.IsSState(d)).OrderBy(d => d.Timestamp);
        }

        /// <summary>
        /// Keeps only idle events. The input must already be time-ordered, because each event is
        /// judged against the one right after it.
        /// </summary>
        private IEnumerable<SystemPowerStatEvent> GetIdleStates(IEnumerable<SystemPowerStatEvent> data)
        {
            SystemPowerStatEvent[] datalist = data.ToArray(); // materialize data
            List<SystemPowerStatEvent> dout = new List<SystemPowerStatEvent>();
            int n = data.Count();
            for (int i = 0; i < n; i++)
            {
                SystemPowerStatEvent d0 = datalist[i];
                // An idle event is kept if it is last, if the next event is also idle, or if the
                // next event comes more than 10 s later. For example, IdleStart at 12:00:00
                // followed by SystemDown at 12:00:05 is dropped, but it is kept if SystemDown
                // comes at 12:00:15; a gap of exactly 10 s is dropped.
                if (SystemPowerStatEvent.IsIdleState(d0) == true) {
                    if (i == n-1) // last data point of the list
                    {
                        dout.Add(d0);
                    }
                    else
                    {
                        SystemPowerStatEvent d1 = datalist[i + 1];
                        if (SystemPowerStatEvent.IsIdleState(d1) == true || (d1.Timestamp -d0.Timestamp).TotalSeconds > 10) {
                            // rule to eliminate more than idle events and data points that are lesd than 10 seconds appart
                            dout.Add(d0);
                        }
                    }
                }
            }
            return dout;
        }

        /// <summary>
        /// Hands the events and this object's guid and logger to an SStateReport, which writes the
        /// file.
        /// </summary>
        public void GenerateSStateReport(IEnumerable<SystemPowerStatEvent> data)
        {
            SStateReport report = new SStateReport() {
                OutputFolder = OutputFolder,
                DCAGuid = DCAGuid,
                Logger = Logger,
                Items = data
            };
            report.GenerateReport();
        }

        public void GenerateIdleStateReport(IEnumerable<SystemPowerStatEvent> data)
        {
            IdleStateReport report = new IdleStateReport() {
                OutputFolder = OutputFolder,
                DCAGuid = DCAGuid,
                Logger = Logger,
                Items = data
            };
            report.GenerateReport();
        }

        /// <summary>
        /// Null input, as Transform returns on missing data, only logs a warning. Otherwise both
        /// reports are written, S-states first, and each report skips itself when its list is
        /// empty.
        /// </summary>
        public void Analyze(IEnumerable<SystemPowerStatEvent> data)
        {
            if (data == null)
                Logger.Log(SvcLogger.LogLevel.Warning, "Nothing to analyze");
            else
            {
                GenerateSStateReport(GetSStates(data));
                GenerateIdleStateReport(GetIdleStates(data));
            }
        }
    }

    /// <summary>
    /// Writes one line per up/down event into a file whose name is built from the V8SSTATE prefix.
    /// </summary>
    public class SStateReport
    {
        string[] ReportHeader = 
        {
            "guid",
            "interval_start_utc",
            "interval_end_utc",
            "interval_local_start",
            "interval_local_end",
            "ts",
            "power_state",
            "details"
        };

        public string OutputFolder { get; set; }
        // data
        public IEnumerable<SystemPowerStatEvent> Items { get; set; }
        public string DCAGuid { get; set; }
        public SvcLogger Logger { get; set; }


        private string Delimeter = '\u0001'.ToString();
        private const string filePrefix = "V8SSTATE";

        public void GenerateReport()
        {
            // Null or empty Items log a warning and write no file; Count() enumerates the lazy
            // sequence once more.
            if (Items == null || Items.Count() == 0) { 
                Logger.Log(SvcLogger.LogLevel.Warning, "No Data. Nothing to report here: SStateReport"); 
                return; 
            }
            // create a file 
            // generate a file name with the correct naming convention
            using (StreamWriter sw = new StreamWriter(DCADBHelper.GetReportFileName(filePrefix), false, new UTF8Encoding()))
            {
                foreach (SystemPowerStatEvent d in Items)
                {
                    // Fields go in this order: guid, session open and close in UTC, then in local
                    // time, the event time, the event name, and the detail name; enum values print
                    // by name.
                    sw.WriteLine(string.Join(DCADBHelper.Delimeter,
                        DCAGuid,
                        CommonHelper.ToDCAReportString(d.OpenTimeUTC),
                        CommonHelper.ToDCAReportString(d.CloseTimeUTC),
                        CommonHelper.ToDCAReportString(d.OpenTimeLocal),
                        CommonHelper.ToDCAReportString(d.CloseTimeLocal),
                        CommonHelper.ToDCAReportString(d.Timestamp),
                        d.PowerStateEvent,
                        d.Details
                        ));
                }
            }
        }
    }

    /// <summary>
    /// Same layout as SStateReport without the detail column, written under the V8IDLE prefix.
    /// </summary>
    public class IdleStateReport
    {
        string[] ReportHeader = 
        {
           "guid",
           "interval_start_utc",
           "interval_end_utc",
           "interval_local_start",
           "interval_local_end",
           "ts",
           "idle_state"
        };

        public string OutputFolder { get; set; }
        // data
        public IEnumerable<SystemPowerStatEvent> Items { get; set; }
        public string DCAGuid { get; set; }
        public SvcLogger Logger { get; set; }

        private const string filePrefix = "V8IDLE";

        public void GenerateReport()
        {
            if (Items == null || Items.Count() == 0) { 
                Logger.Log(SvcLogger.LogLevel.Warning, "No Data. Nothing to report here: IdleStateReport"); 
                return; 
            }
            // create a file 
            // generate a file name with the correct naming convention
            using (StreamWriter sw = new StreamWriter(DCADBHelper.GetReportFileName(filePrefix), false, new UTF8Encoding()))
            {
                foreach (SystemPowerStatEvent d in Items)
                {
                    // The last field is the IdleStart or IdleEnd name.
                    sw.WriteLine(string.Join(DCADBHelper.Delimeter,
                        DCAGuid,
                        CommonHelper.ToDCAReportString(d.OpenTimeUTC),
                        CommonHelper.ToDCAReportString(d.CloseTimeUTC),
                        CommonHelper.ToDCAReportString(d.OpenTimeLocal),
                        CommonHelper.ToDCAReportString(d.CloseTimeLocal),
                        CommonHelper.ToDCAReportString(d.Timestamp),
                        d.PowerStateEvent
                        ));
                }
            }
        }
    }
}
