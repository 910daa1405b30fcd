/*
 * Computes device-usage data from a collector database and writes it out as two result sets.
 * Execute runs the known-devices analysis first and the 2-in-1 analysis second. Each helper opens
 * its own DBQueryEngine connection on options.IdcDatabaseFilename, catches and logs its own
 * exceptions, and closes the connection in finally, so a failure in the first does not stop the
 * second. The 2-in-1 part hands its SQL straight to the engine for logging. The known-devices part
 * reads the rows into memory, replays insert, removal and power-down events in time order to total
 * each device's active seconds, and logs a table it builds itself.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using Intel.DCA.Common;
using static Intel.DCA.Common.SvcLogger;
using AnalyzerTask;

namespace DevUseAnalyzer
{
    /// <summary>
    /// The task holds no state of its own; it passes the options and itself to the two helper
    /// classes, which use it to raise ATL log messages.
    /// </summary>
    public class DevUseAnalyzerTask : AnalyzerTask.AnalyzerTaskBase
    {
        /// <summary>
        /// These name the output files: V8DEVUSE4KNOWN for the per-device usage table and
        /// V8DEVUSE2IN1 for the 2-in-1 state log.
        /// </summary>
        public const string V8DEVUSE4KNOWN = "V8DEVUSE4KNOWN";
        public const string V8DEVUSE2IN1 = "V8DEVUSE2IN1";
        /// <summary>
        /// Passed to the base class as the task identifier and used as the source of this class's
        /// own error messages.
        /// </summary>
        public const string ID = "V8DEVUSE";

        public DevUseAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// The order is fixed: known devices run before 2-in-1. Both helpers catch their own
        /// exceptions, so this catch only sees errors raised outside their try blocks, such as one
        /// thrown when creating or closing a DBQueryEngine.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try
            {

                //Known devices list execute.
                DevUse_KnownDevices DevUse_KnownDevices = new DevUse_KnownDevices();
                DevUse_KnownDevices.Analyze(options, this);

                //2 In 1 device execute.
                DevUse_2In1 DevUse_2in1 = new DevUse_2In1();
                DevUse_2in1.Analyze(options, this);

            }
            catch (Exception e)
            {
                // The ATL message gets only e.Message, while the logger call below concatenates e
                // itself, whose string form includes the stack trace.
                base.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.AN_UNHANDLED_EXCEPTION_CAUGHT_WHILE_EXECUTING_ANALYZER_TASK,
                                               "Exception while running Dev Use analyzer task: " + e.Message, ID);
                options.Logger.Log(LogLevel.ERROR, "Exception while running Dev Use: " + e);
            }
        }
    }


    /* PRIVATE CLASS FOR 2 IN 1 */
    class DevUse_2In1
    {
        public class DevUse2In1Row
        {
            public DateTime ts;
            public int state;
        }


        /// <summary>
        /// Failures are reported through the task and not rethrown, and the connection is closed in
        /// finally even when InitDBConnection fails.
        /// </summary>
        public void Analyze(AnalyzerTaskExecutionOptions options, DevUseAnalyzerTask task)
        {
            // Raw value 2 maps to 'T', 3 to 'NT' and 1 to 'U'; any other value matches no WHEN, so
            // the row is kept with a NULL status. Joining on both id_input and session_id keeps
            // samples from one session from matching inputs of another.
            string query = @"
                         SELECT datetime(b.measurement_time) as measurement_time, 
                         case when b.value=2 then 'T' when b.value=3 then 'NT' when b.value=1 then 'U' end as twoin1status  
                         from inputs a inner join counters_ull_time_data b  on a.id_input=b.id_input and a.session_id=b.session_id
                         where ( a.input_description='DEVINTERFACE:::2_IN_1_STATE::' ) order by measurement_time asc ";

            DBQueryEngine dbqe = new DBQueryEngine();

            try
            {
                // start up db connection
                dbqe.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                string v8dev2in1RowHdr = "V8DEVUSE2IN1";
                dbqe.GetV8RowHeader(options.SystemGuid, out v8dev2in1RowHdr, '\u0001');

                LogQueryResultsConfig config = new LogQueryResultsConfig();
                config.Prefix = v8dev2in1RowHdr;
                config.DirectoryPath = options.CollectorDataLocation;
                config.FilenamePrefix = DevUseAnalyzerTask.V8DEVUSE2IN1;
                config.Query = query;
                // The engine receives the SQL text itself, so the query runs inside
                // LogQueryResults and this method never handles the rows.
                dbqe.LogQueryResults(config);

            }
            catch (Exception e)
            {

                task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.AN_UNHANDLED_EXCEPTION_CAUGHT_WHILE_EXECUTING_ANALYZER_TASK,
                                               "Exception while running DevUse2in1 analyzer task: " + e.Message, "DevUseAnalyzerTask");
                options.Logger.Log(LogLevel.ERROR, "Exception while running DevUse2in1 " + e.ToString());
            }

            finally
            {
                dbqe.CloseDBConnection();
            }
        }

    }


    /* Private class for Known devices */
    class DevUse_KnownDevices
    {
        /// <summary>
        /// Used as the source of this class's ATL messages, where the outer task uses V8DEVUSE.
        /// </summary>
        public const string ID = "DevUseAnalyzerTask";

        /// <summary>
        /// All three UNION branches of the query fill these same six aliases, so every row is read
        /// by these names whatever kind of event it is.
        /// </summary>
        public const string KEY_MEASUREMENT_TIME = "MEASUREMENT_TIME";
        public const string KEY_PRIVATE_DATA = "PRIVATE_DATA";
        public const string KEY_DEV_GUID = "Dev_GUID";
        public const string KEY_DEV_HW_NAME = "Dev_HW_Name";
        public const string KEY_DEV_NAME = "Device_Friendly_Name";
        public const string KEY_STATUS = "Status";
        /// <summary>
        /// These are sentinel Dev_GUID values. A row equal to KEY_STATE_DOWN closes open device
        /// intervals, and KEY_STATE_UP is recognised but changes nothing. The query's last branch
        /// emits KEY_STATE_DOWN itself at the session close time.
        /// </summary>
        public const string KEY_STATE_UP = "SYSTEMPOWERSTAT(1)";
        public const string KEY_STATE_DOWN = "SYSTEMPOWERSTAT(0)";

        /// <summary>
        /// These are compared against the Status column. INSERTED and PRESENT both count as active,
        /// and REMOVED ends an active interval. Any other value, including UNKNOWN, matches no case
        /// and only overwrites the stored status.
        /// </summary>
        public const int DEV_STATUS_UNKNOWN = 0;
        public const int DEV_STATUS_INSERTED = 1;
        public const int DEV_STATUS_REMOVED = 2;
        public const int DEV_STATUS_PRESENT = 4;

        /// <summary>
        /// Each instance is one tracked device, keyed by dev_uqid. While the device is active,
        /// measurement_time is the start of the current interval; otherwise it is the time of the
        /// last transition. dev_usage_seconds sums the closed intervals.
        /// </summary>
        public class DevUseKnownDevicesRow
        {
            public int dev_uqid;
            public DateTime measurement_time;
            public int private_data;
            public string dev_guid;
            public string dev_hw_name;
            public string dev_friendly_name;
            public int dev_status = DEV_STATUS_REMOVED;
            public double dev_usage_seconds = 0.0;
            public int dev_status_cache = 0;
            /// <summary>
            /// dev_status_first is exported and decides whether the device is written out; each
            /// device event overwrites it.
            /// </summary>
            public int dev_status_first = 0;

            /// <summary>
            /// Example: inserted at 10:00:00 and powered down at 10:20:00 adds 1200 s, moves
            /// measurement_time to 10:20:00, keeps INSERTED in dev_status_cache and marks the
            /// device REMOVED. An inactive device, or poweroff false, changes nothing, and
            /// dev_status_first is never touched. Returns the running total.
            /// </summary>
            public double powerstat(bool poweroff, DateTime ts)
            {
                if (poweroff && (dev_status == DEV_STATUS_INSERTED || dev_status == DEV_STATUS_PRESENT))
                {
                    dev_usage_seconds += (ts - measurement_time).TotalSeconds;
                    measurement_time = ts;
                    dev_status_cache = dev_status;
                    dev_status = DEV_STATUS_REMOVED;
                }
                return dev_usage_seconds;
            }
        }

        public void Analyze(AnalyzerTaskExecutionOptions options, DevUseAnalyzerTask task)
        {
            // The first branch pivots device events per (MEASUREMENT_TIME, PRIVATE_DATA) from
            // string counters joined to the status counter. The second carries sleep and wake rows
            // with INPUT_NAME in the Dev_GUID column, which the C# compares to the power
            // sentinels. The third adds one 'SYSTEMPOWERSTAT(0)' row at CLOSE_TIME_LOCAL. The
            // final ORDER BY sorts the whole union, which usage needs because it is computed from
            // consecutive timestamps.
            string query = @"

                SELECT

                    A.MEASUREMENT_TIME as MEASUREMENT_TIME,
	                A.PRIVATE_DATA as PRIVATE_DATA,
	                MAX(CASE WHEN A.INPUT_DESCRIPTION='DEVINTERFACE:::DEV_GUID::' THEN A.VALUE END) AS Dev_GUID,
	                MAX(CASE WHEN A.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_HW_NAME::' THEN A.VALUE END) AS Dev_HW_Name,
                    MAX(CASE WHEN A.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_FRIENDLY_NAME::' THEN A.VALUE END) AS Device_Friendly_Name,
                    MAX(CASE WHEN B.INPUT_DESCRIPTION='DEVINTERFACE:::STATUS::' THEN B.VALUE END) AS Status

                FROM

                    (
                        SELECT
                            I.INPUT_DESCRIPTION,
                            S.MEASUREMENT_TIME,
                            S.PRIVATE_DATA,
                            S.VALUE
                        FROM INPUTS I
                        INNER JOIN COUNTERS_STRING_TIME_DATA  S
                        ON I.ID_INPUT = S.ID_INPUT AND I.SESSION_ID=S.SESSION_ID
                        WHERE (
                            I.INPUT_DESCRIPTION='DEVINTERFACE:::DEV_GUID::'
                            OR I.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_HW_NAME::'
                            OR I.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_FRIENDLY_NAME::'
                            )
                    )
                A INNER JOIN
                    (
                        SELECT
                            D.INPUT_DESCRIPTION,
                            U.MEASUREMENT_TIME,
                            U.PRIVATE_DATA,
                            U.VALUE
                        FROM INPUTS D
                        INNER JOIN COUNTERS_ULL_TIME_DATA U
                        ON D.ID_INPUT = U.ID_INPUT AND D.SESSION_ID=U.SESSION_ID
                        WHERE D.INPUT_DESCRIPTION='DEVINTERFACE:::STATUS::'
                    ) B
                ON A.MEASUREMENT_TIME=B.MEASUREMENT_TIME AND A.PRIVATE_DATA=B.PRIVATE_DATA
                GROUP BY
                A.MEASUREMENT_TIME, A.PRIVATE_DATA

                UNION 

                SELECT
		
			        UU.MEASUREMENT_TIME,
			        UU.PRIVATE_DATA,
			        II.INPUT_NAME AS Dev_GUID,
			        II.INPUT_DESCRIPTION AS Dev_HW_Name,
			        II.GUID AS Device_Friendly_Name,
			        II.ID_INPUT AS Status
		
		        FROM

                INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA UU
		        ON II.ID_INPUT = UU.ID_INPUT 
				and II.session_id = UU.session_id
		        WHERE INPUT_DESCRIPTION IN ('OS:::SSTATE_DOWN::','OS:::SSTATE_UP::')
				GROUP BY UU.MEASUREMENT_TIME, UU.PRIVATE_DATA
				
				UNION 
				select 
				    MAX(VALUE) as MEASUREMENT_TIME,
				    0 as PRIVATE_DATA,
				    'SYSTEMPOWERSTAT(0)' AS Dev_GUID,
				    KEY AS Dev_HW_Name,
				    SESSION_ID AS GUID,
				    0 AS Status
				    from DB_META_DATA
				WHERE KEY = 'CLOSE_TIME_LOCAL'

				ORDER BY MEASUREMENT_TIME ASC	

                ";

            DBQueryEngine dbqe = new DBQueryEngine();
            try
            {
                // start up db connection for known devices
                dbqe.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                DataTable deviceRawData = dbqe.RetrieveTableData(query);

                string v8knowndevRowHdr = "V8DEVUSE4KNOWN";
                dbqe.GetV8RowHeader(options.SystemGuid, out v8knowndevRowHdr, '\u0001');

                // Rows are added positionally, so this column order must match the object array
                // built for each device below.
                DataTable inputs = new DataTable();
                inputs.Columns.Add("ts", typeof(string));
                inputs.Columns.Add("device", typeof(string));
                inputs.Columns.Add("hw_name", typeof(string));
                inputs.Columns.Add("name", typeof(string));
                inputs.Columns.Add("duration", typeof(double));
                inputs.Columns.Add("status", typeof(int));

                // With no rows at all, only a warning is logged and no file is written.
                if (deviceRawData.IsInitialized && deviceRawData.Rows.Count > 0)
                {
                    // This is overwritten on every row, so after the loop it holds the last row's
                    // time, which the ascending order makes the latest.
                    DateTime session_close_time = new DateTime();
                    List <DevUseKnownDevicesRow> device_parsed_data = new List <DevUseKnownDevicesRow>();

                    foreach (DataRow row in deviceRawData.Rows)
                    {
                        string dev_guid = row[KEY_DEV_GUID].ToString();
                        string dev_hw_name = row[KEY_DEV_HW_NAME].ToString();
                        DateTime log_msr_time = (DateTime)row[KEY_MEASUREMENT_TIME];
                        int dev_status = System.Convert.ToInt32(row[KEY_STATUS]);
                        int dev_status_cache = dev_status;
                        int dev_status_first = dev_status;
                        // This is an anonymous-type hash over GUID and hardware name. Rows with
                        // the same pair get the same id within this run and merge into one entry;
                        // friendly name and PRIVATE_DATA play no part.
                        int this_device_unique_id = new { dev_guid, dev_hw_name }.GetHashCode();
                        session_close_time = log_msr_time;
                        int device_idx = -1;

                        // On power-down, every tracked active device is closed at this time. A
                        // power-up row does nothing, so devices stay REMOVED after wake until
                        // their next INSERTED or PRESENT event.
                        if (row[KEY_DEV_GUID].ToString().Equals(KEY_STATE_DOWN.ToString()))
                        {
                            foreach (DevUseKnownDevicesRow o in device_parsed_data)
                            {
                                o.powerstat(true, log_msr_time);
                            }
                        }
                        else if (row[KEY_DEV_GUID].ToString().Equals(KEY_STATE_UP.ToString()))
                        {

                        }
                        else
                        {
                            // device_idx stays -1 when no entry has this id, which sends the row
                            // to the new-device branch.
                            bool known_device = (device_idx = device_parsed_data.FindIndex(o => (o.dev_uqid == this_device_unique_id))) >= 0;

                            if (known_device)
                            {
                                // From here dev_status_cache holds the previously stored status,
                                // which the switch compares with the new one.
                                dev_status_cache = device_parsed_data[device_idx].dev_status;

                                switch (dev_status)
                                {
                                    // Example: PRESENT stored at 09:00:00, then REMOVED at
                                    // 09:02:30, adds 150 s. dev_status_first takes the previous
                                    // status, so a device removed after being active is still
                                    // exported, while REMOVED after REMOVED keeps it REMOVED.
                                    case DEV_STATUS_REMOVED:
                                        if (dev_status_cache == DEV_STATUS_INSERTED || dev_status_cache == DEV_STATUS_PRESENT)
                                        {
                                            device_parsed_data[device_idx].dev_usage_seconds += (log_msr_time - device_parsed_data[device_idx].measurement_time).TotalSeconds;
                                        }

                                        //record timestamp of that uninstall event 
                                        //    so, that we have total active time (in sec) during the current modern session 
                                        device_parsed_data[device_idx].measurement_time = log_msr_time;
                                        dev_status_first = dev_status_cache;
                                        dev_status_cache = DEV_STATUS_REMOVED;
                                        break;
                                    // A repeated active event leaves the interval start alone, so
                                    // INSERTED then PRESENT counts from the INSERTED time. Only a
                                    // change from inactive to active restarts the interval at this
                                    // row.
                                    case DEV_STATUS_PRESENT:
                                    case DEV_STATUS_INSERTED:
                                        if (dev_status_cache != DEV_STATUS_INSERTED && dev_status_cache != DEV_STATUS_PRESENT)
                                        {
                                            device_parsed_data[device_idx].measurement_time = log_msr_time;

                                            dev_status_cache = dev_status;

                                            dev_status_first = dev_status;
                                        }
                                        break;
                                }
                                // All three fields are written back on every device event. Where
                                // no branch changed them, dev_status_first holds the new status
                                // and dev_status_cache the previous one.
                                device_parsed_data[device_idx].dev_status = dev_status;
                                device_parsed_data[device_idx].dev_status_cache = dev_status_cache;
                                device_parsed_data[device_idx].dev_status_first = dev_status_first;
                            }
                            else
                            {
                                // PRIVATE_DATA and the friendly name are taken only from a
                                // device's first row; later rows never update them.
                                int private_data = System.Convert.ToInt32(row[KEY_PRIVATE_DATA]);
                                string dev_friendly_name = row[KEY_DEV_NAME].ToString();

                                // The first event sets the interval start even if its status is
                                // REMOVED. A device whose events are all REMOVED keeps
                                // dev_status_first at REMOVED and is left out of the output.
                                DevUseKnownDevicesRow device = new DevUseKnownDevicesRow();

                                device.dev_uqid = this_device_unique_id;
                                device.measurement_time = log_msr_time;
                                device.private_data = private_data;
                                device.dev_guid = dev_guid;
                                device.dev_hw_name = dev_hw_name;
                                device.dev_friendly_name = dev_friendly_name;
                                device.dev_status = dev_status;
                                device.dev_status_cache = dev_status;
                                device.dev_status_first = dev_status;
                                device_parsed_data.Add(device);
                            }
                        }
                    }

                    // Intervals still open at the end of the data are closed at
                    // session_close_time. The exported time is therefore the last transition or
                    // closing time, not the first sighting.
                    foreach (DevUseKnownDevicesRow o in device_parsed_data)
                    {
                        o.powerstat(true, session_close_time);
                        // Usage is rounded to whole seconds but stays a double to fit the duration
                        // column.
                        object[] devc_vars = { o.measurement_time.ToString("yyyy-MM-dd HH:mm:ss"),
                                            o.dev_guid, 
                                            o.dev_hw_name, 
                                            o.dev_friendly_name, 
                                            Math.Round(o.dev_usage_seconds),
                                            o.dev_status_first
                                            };

                        // Unboxing as int works because dev_status_first is an int field.
                        if ((int)devc_vars[5] != DEV_STATUS_REMOVED)
                        {
                            inputs.Rows.Add(devc_vars);
                        }
                    }

                    //2. Now execute Cprq Logging for Known Devices
                    LogQueryResultsConfig config = new LogQueryResultsConfig();
                    // Rows here are computed in code, not by SQL, so the table goes through
                    // logDataTableResults. The call is made even when every device was filtered
                    // out.
                    config.Prefix = v8knowndevRowHdr;
                    config.DirectoryPath = options.CollectorDataLocation;
                    config.FilenamePrefix = DevUseAnalyzerTask.V8DEVUSE4KNOWN;
                    dbqe.logDataTableResults(config, inputs);
                }
                else
                {
                    task.LogAtlMessage(LogLevel.WARNING, AtlErrorCodes.EXPECTED_DATA_MISSING_FROM_DATABASE,
                                               "No metrics found to associal with Known Devices", ID);
                }


            }
            catch (Exception e)
            {
                // Unlike the 2-in-1 path, this catch sends the full exception text only to the ATL
                // message and writes nothing to options.Logger.
                task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.AN_UNHANDLED_EXCEPTION_CAUGHT_WHILE_EXECUTING_ANALYZER_TASK,
                                               "Exception while running DevUseForKnown analyzer task: " + e.ToString(), ID);
            }

            finally
            {
                // This runs whether or not InitDBConnection succeeded.
                dbqe.CloseDBConnection();
            }
        }
    }
}
