/*
 * Reads a per-collection SQLite database of WiFi and power counters, sorts its recording sessions
 * into valid and invalid ones, and writes four filtered report tables: card, state, error and
 * access point. The shared setup must run first: attach the second database, build the session
 * tables and create the analysis_interval view, because every report query joins or cross-joins on
 * them. The access point section also reads wifi_state_summary, which the state section creates.
 * Each report has its own try/catch, so a failure is logged and later reports still run. An outer
 * catch logs setup failures, and finally closes the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Data;

using Intel.DCA.Common;
using static Intel.DCA.Common.SvcLogger;
using AnalyzerTask;

namespace WifiAnalyzer
{
    /// <summary>
    /// Analyzer task identified by ID. All of its work happens in Execute, which owns one query
    /// engine for the whole run.
    /// </summary>
    public class WifiAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Identifier passed to the base constructor together with the dependency list and the
        /// optional parameter string.
        /// </summary>
        public const string ID = "WifiAnalyzerTask";

        public WifiAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) { }

        /// <summary>
        /// Runs every query in order on one connection. Tables and views are created without "if
        /// not exists", so each run expects a database that does not already hold them; a second
        /// create fails into the surrounding catch.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can close whatever connection was
            // opened, and can skip closing when construction itself threw.
            DBQueryEngine obj_dbQueryEngine = null;
            try
            {
                obj_dbQueryEngine = new DBQueryEngine();
                // The main database file is looked up by a fixed name inside the collector output
                // directory; IdcDatabaseFilename is attached next as a second schema.
                string dbpath = Path.Combine(options.CollectorDataLocation, "wifi.atldb");
                obj_dbQueryEngine.InitDBConnection(dbpath, options.Logger);
                String strQry_attachIdc = null;
                // Doubling each single quote keeps the file path a single SQL string literal, so a
                // path such as O'Brien becomes O''Brien inside ATTACH. A null filename becomes an
                // empty literal.
                strQry_attachIdc = "ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
                // After this, queries can address the attached file as IDC_DATABASE; the
                // invalid-session and error queries read from it explicitly.
                obj_dbQueryEngine.RunQuery(strQry_attachIdc);

                //invalid_session_ids being less than 3 minutes, removing tempaccess sessions and sessions with out of place timestamps
                String strQry_validSessionIDs = "create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
                // A session is valid only if all four time keys are present and non-null and its
                // UTC close is more than 180 seconds after its UTC open. For example, open
                // 10:00:00 and close 10:02:00 gives interval_sec 120, so the session is dropped;
                // open 10:00:00 and close 10:03:01 gives 181, so it is kept.
                String strQry_insertValidSIDs = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
                     strftime('%s',close_time_utc) - strftime( '%s', open_time_utc ) as interval_sec from 
					 (select session_id,count(*) as numrows from db_meta_data where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') 
						and value is not NULL group by session_id) a 
                     inner join 
					 (select session_id,max(case when key = 'OPEN_TIME_UTC' then datetime(value) end ) as open_time_utc,
                     max(case when key = 'CLOSE_TIME_UTC' then datetime(value) end ) as close_time_utc,
                     max(case when key = 'OPEN_TIME_LOCAL' then datetime(value) end ) as open_time_local,
                     max(case when key = 'CLOSE_TIME_LOCAL' then datetime(value) end ) as close_time_local 
					 from db_meta_data
					 where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') 
					 and value is not NULL group by session_id) b 
                     on a.session_id = b.session_id 
					 where numrows = 4 
					 and 
						strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) > 180";
                // valid_session_ids must exist before the invalid-session query, which excludes
                // its ids and takes its min/max bounds. The state, error and AP reads also join on
                // this table.
                obj_dbQueryEngine.RunQuery(strQry_validSessionIDs);
                obj_dbQueryEngine.RunQuery(strQry_insertValidSIDs);

                //all sessionids in a flat table (utc and local)
                String strQry_allSessionIDs = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";
                // Pivots every session's key/value metadata rows into one row of raw text values,
                // with no datetime() conversion and no validity filter. The analysis_interval view
                // below uses this table to find the overall first open and last close.
                String strQry_insertAllSIDs = @"insert into tmp_all_session_ids
                                                        select 
                                                        	session_id,
                                                        	max(case	
                                                        		when key = 'OPEN_TIME_UTC' then (value)
                                                        	end ) as open_time_utc,
                                                        	max(case 
                                                        		when key = 'CLOSE_TIME_UTC' then (value)
                                                        	end ) as close_time_utc,
                                                        	max(case
                                                        		when key = 'OPEN_TIME_LOCAL' then (value)
                                                        	end ) as open_time_local,
                                                        	max(case
                                                        		when key = 'CLOSE_TIME_LOCAL' then (value)
                                                        	end ) as close_time_local
                                                        from 
                                                        	db_meta_data
                                                        group by
                                                        	session_id";
                obj_dbQueryEngine.RunQuery(strQry_allSessionIDs);
                obj_dbQueryEngine.RunQuery(strQry_insertAllSIDs);

                //analysis_interval view
                String strQry_analysisInterval = @"create view analysis_interval
                                                    as
                                                    select distinct 
                                                    	datetime(a.interval_start_utc) as interval_start_utc,
                                                    	datetime(a.interval_end_utc) as interval_end_utc,
                                                    	datetime(b.open_time_local) as interval_start_local,
                                                    	datetime(c.close_time_local) as interval_end_local
                                                    from
                                                    (
                                                    	select
                                                    		min( open_time_utc ) as interval_start_utc,
                                                    		max( close_time_utc ) as interval_end_utc
                                                    	from	
                                                    		tmp_all_session_ids 
                                                    ) a
                                                    inner join	
                                                    	tmp_all_session_ids b
                                                    on
                                                    	a.interval_start_utc = b.open_time_utc
                                                    inner join	
                                                    	tmp_all_session_ids c
                                                    on
                                                    	a.interval_end_utc = c.close_time_utc
                                                    limit 1";
                // The view takes the earliest UTC open and latest UTC close over all sessions. It
                // fetches the local times from whichever sessions have exactly those UTC values,
                // and keeps one row. If no session matches either value, the view is empty, and
                // every later cross join with it yields no rows.
                obj_dbQueryEngine.RunQuery(strQry_analysisInterval);

                //Invalid session IDs data table
                String strQry_InvalidSIDsDataTable = @"create table invalid_session_ids
                                                        (
                                                        	analysis_open_time_utc datetime,
                                                        	analysis_close_time_utc	datetime,
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime,
                                                        	interval_sec int,
                                                        	reason text
                                                        )";
                // Lists metadata sessions from the attached database that are not in
                // valid_session_ids, with the first matching reason. A null span is a missing
                // timestamp, a negative span is reversed times, and a span below 180 seconds is
                // too short. A session of 180 seconds or more that was rejected for a missing
                // local key gets a null reason. Every row also carries the min open and max close
                // of the valid sessions.
                String strQry_insertInvalidSIDsDataTable = @"insert into invalid_session_ids
                                                    SELECT
                                                	a.analysis_open_time_utc,
                                                	a.analysis_close_time_utc,
                                                	session_id,
                                                	open_time_utc,
                                                	close_time_utc,
                                                	open_time_local,
                                                	close_time_local,
                                                	interval_sec,
                                                	case
                                                		when interval_sec is null then 'Missing open/close utc timestamp'
                                                		when interval_sec < 0 then 'Invalid time stamps. close_time_utc < open_time_utc'
                                                		when interval_sec < 180 then 'Session less than three minutes long.'
                                                	end as reason
                                                from
                                                (
                                                select
                                                	b.session_id,
                                                	b.open_time_utc,
                                                	b.close_time_utc,
                                                	b.open_time_local,
                                                	b.close_time_local,
                                                	strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) as interval_sec
                                                from
                                                (
                                                	select 
                                                		session_id, 
                                                		count(*) as numrows
                                                	from
                                                		IDC_DATABASE.db_meta_data
                                                	group by
                                                		session_id
                                                ) a
                                                inner join	
                                                (
                                                	select 
                                                		session_id,
                                                		max(case	
                                                			when key = 'OPEN_TIME_UTC' then datetime(value)
                                                		end ) as open_time_utc,
                                                		max(case 
                                                			when key = 'CLOSE_TIME_UTC' then datetime(value)
                                                		end ) as close_time_utc,
                                                		max(case
                                                			when key = 'OPEN_TIME_LOCAL' then datetime(value)
                                                		end ) as open_time_local,
                                                		max(case
                                                			when key = 'CLOSE_TIME_LOCAL' then datetime(value)
                                                		end ) as close_time_local
                                                	from 
                                                		IDC_DATABASE.db_meta_data
                                                	group by
                                                		session_id
                                                )	b
                                                on
                                                	a.session_id = b.session_id
                                                where
                                                	a.session_id not in ( select session_id from valid_session_ids )
                                                ) qa
                                                cross join
                                                (
                                                select 
                                                	min( open_time_utc) as analysis_open_time_utc,
                                                	max( close_time_utc) as analysis_close_time_utc
                                                from	
                                                	valid_session_ids
                                                ) a";
                // Must run after valid_session_ids is filled, since both the NOT IN filter and the
                // analysis bounds read that table.
                obj_dbQueryEngine.RunQuery(strQry_InvalidSIDsDataTable);
                obj_dbQueryEngine.RunQuery(strQry_insertInvalidSIDsDataTable);

                //create and insert new session ids table
                String strQry_allSIDsDataTable = @"create table all_session_ids
                                                    (
                                                    	interval_start_utc datetime,
                                                    	interval_end_utc	datetime,
                                                    	interval_start_local datetime,
                                                    	interval_end_local	datetime,
                                                    	session_id int,
                                                    	open_time_utc datetime,
                                                    	close_time_utc datetime,
                                                    	open_time_local datetime,
                                                    	close_time_local datetime,
                                                    	interval_sec int,
                                                    	is_valid text,
                                                    	reason text
                                                    )";
                // Combined table of invalid sessions followed by valid ones. Each row is widened
                // with the analysis interval, so all rows carry the same interval bounds.
                obj_dbQueryEngine.RunQuery(strQry_allSIDsDataTable);

                // Invalid rows are tagged 'invalid' and keep their computed reason. If
                // analysis_interval is empty, this cross join inserts nothing.
                String strQry_insertInvalidSessions = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                            ( 
                                                            invalid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";
                obj_dbQueryEngine.RunQuery(strQry_insertInvalidSessions);

                // Valid rows are tagged 'valid' with an empty reason string rather than null.
                String strQry_insertValidSessions = @"insert into all_session_ids
                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid','' from
                                                        ( 
                                                        valid_session_ids
                                                        cross join 
                                                        analysis_interval
                                                        )";
                obj_dbQueryEngine.RunQuery(strQry_insertValidSessions);


                // Counts WIFI interface-state samples whose value is outside the ten known state
                // names. Any such sample blocks both the state report and the access point report
                // further down.
                String strQry_Count_Unknown_State_Rows = @"select 
                                        count(*) as no_of_rows
                                        from input_libraries a 
										inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                        inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                                        where a.name = 'WIFI' and b.input_description='NET:WIFI:INTERFACE:STATE::' 
										and c.value not in ('IDLE','SCANNING','CONNECTING','AUTHENTICATING','CONNECTED','DISCONNECTING','DISCONNECTED','UNAVAILABLE','FAILED','DISABLED')";

                // count(*) with no GROUP BY always returns exactly one row, so the later Rows[0]
                // reads depend on this shape.
                DataTable odt_noofrows = new DataTable();
                odt_noofrows = obj_dbQueryEngine.RetrieveTableData(strQry_Count_Unknown_State_Rows);
                                                
                // Card report: failures here are logged with the V8WiFiCARD tag, and the state,
                // error and AP sections still run.
                try
                {
                    //WiFi card
                    String strQry_Select_WifiCard = string.Format(@"select strftime('%Y-%m-%d %H:%M:%S',f.interval_start_utc) as interval_start_utc,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_utc) as interval_end_utc,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_start_local) as interval_start_local,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_local) as interval_end_local,
                                        min( datetime( c.measurement_time) ) as dt,
                                        case when b.input_description ='NET:WIFI:AP:CONNECTED\INTERFACE_NAME::' then c.value end  AS interface_card 
                                        from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                        inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID inner join db_meta_data d on d.SESSION_ID=c.SESSION_ID
                                        inner join all_session_ids e on e.session_id= c.session_id 
                                        cross join analysis_interval f where a.name = 'WIFI' and b.input_description='NET:WIFI:AP:CONNECTED\INTERFACE_NAME::' 
                                        group by  f.interval_start_utc, f.interval_end_utc, f.interval_start_local, f.interval_end_local, interface_card");

                    // Rows are grouped by the interval columns and the reported interface value.
                    // Each distinct value keeps its earliest measurement time as dt; the card
                    // query joins all_session_ids, so invalid sessions count here too.
                    DataTable odt_WifiCard = new DataTable();
                    odt_WifiCard = obj_dbQueryEngine.RetrieveTableData(strQry_Select_WifiCard);

                    //filtering rows
                    for (int i = odt_WifiCard.Rows.Count - 1; i >= 0; i--)
                    {
                        // Matches six dot-free pairs separated by colons, such as
                        // a1:b2:c3:d4:e5:f6; such values are removed from the card report.
                        bool matchesMacAddress = Regex.IsMatch(odt_WifiCard.Rows[i]["interface_card"].ToString(), @"^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$");
                        // Matches five alphanumeric runs joined by four hyphens, such as
                        // 00-1A-2B-3C-4D; runs may be empty, so "----" also matches.
                        bool matchesMacAddressWinFormat = Regex.IsMatch(odt_WifiCard.Rows[i]["interface_card"].ToString(), @"^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
                        // A row is removed if its value looks like either address form or equals
                        // one of the ten state names. Only other values, such as interface names,
                        // remain in the card report.
                        if (matchesMacAddress || matchesMacAddressWinFormat || odt_WifiCard.Rows[i]["interface_card"].ToString() == "IDLE" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "SCANNING" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "CONNECTING" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "AUTHENTICATING" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "CONNECTED" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "DISCONNECTING" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "DISCONNECTED" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "UNAVAILABLE" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "FAILED" || odt_WifiCard.Rows[i]["interface_card"].ToString() == "DISABLED")
                        {
                            // Walking from the last index down keeps the remaining indexes correct
                            // even when Delete removes a row at once, as it does for a row still
                            // in the Added state.
                            odt_WifiCard.Rows[i].Delete();
                        }
                    }
		            // Rows marked Deleted stay in the collection until AcceptChanges, so this must
		            // run before the table is logged.
		            odt_WifiCard.AcceptChanges();
                    
                    /* logging the results */
                    LogQueryResultsConfig obj_logquerycard = new LogQueryResultsConfig();
                    // The system GUID and file name prefix together name the output written into
                    // the collector data directory.
                    obj_logquerycard.Prefix = options.SystemGuid;
                    obj_logquerycard.DirectoryPath = options.CollectorDataLocation;
                    obj_logquerycard.FilenamePrefix = "V8WiFiCARD";
                    obj_dbQueryEngine.logDataTableResults(obj_logquerycard, odt_WifiCard);
                }
                catch (Exception ex)
                {
                    // The exception text and the report tag are appended to one message, so the
                    // log shows which report failed.
                    LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.REPORT_INVALID_CONFIGURATION, "Exception while running WiFi card: " + ex.ToString() + "V8WiFiCARD");
                }

                #region Wifi state
                //wifi state - Setting up wifi_state_summary table
                try
                {
                    //db time and close from db session meta data within valid boundaries
                    String strQry_CreatewifitempstatesummaryTable = "create table tmp_wifi_state_summary (measurement_time datetime, wifi_state varchar(255), session_id int, datatype int);";
                    // State samples get datatype 1. Grouping by measurement_time alone keeps one
                    // row per timestamp, so two samples at the same instant, even from different
                    // sessions, collapse into one row.
                    String strQry_InsertwifitempstatesummaryTable = @"insert into tmp_wifi_state_summary 
																SELECT  c.measurement_time, 
                                                                        c.value as state,
                                                                        c.session_id,
                                                                        1 as datatype
                                                                from input_libraries a 
                                                                inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                                                inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                                                                inner join valid_session_ids d on b.session_id = d.session_id 
                                                                where a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:STATE::' 
                                                                group by c.measurement_time 
                                                                order by c.measurement_time;";

                    // System power up/down events are stored with their input description as the
                    // state and datatype 0. They act as end points that cut the preceding WiFi
                    // state's duration, and are never reported themselves.
                    String strQry_InsertwifitempstatesummaryTable2 = @"insert into tmp_wifi_state_summary 
																SELECT  c.measurement_time, 
                                                                        b.input_description as state,
                                                                        c.session_id,
                                                                        0 as datatype
                                                                from input_libraries a 
                                                                inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                                                inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                                                                inner join valid_session_ids d on b.session_id = d.session_id 
                                                                where a.name = 'SYSTEMPOWERSTAT' and b.input_description in ('OS:::SSTATE_UP::','OS:::SSTATE_DOWN::')
                                                                group by c.measurement_time 
                                                                order by c.measurement_time;";

                    // Adds one datatype 0 CLOSE_TIME marker per valid session that has WIFI state
                    // inputs. Its measurement_time is the session's local close time, so the last
                    // state of a session ends at close.
                    String strQry_InsertwifitempstatesummaryTable3 = @"insert into tmp_wifi_state_summary 
																SELECT  e.value, 
                                                                        'CLOSE_TIME' as state,
                                                                        e.session_id,
                                                                        0 as datatype
                                                                from input_libraries a
                                                                inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                                                inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                                                                inner join valid_session_ids d on a.session_id = d.session_id 
                                                                inner join DB_META_DATA e on e.session_id = d.session_id
                                                                where e.key IN ('CLOSE_TIME_LOCAL') and a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:STATE::' 
                                                                group by e.key, e.session_id
                                                                order by e.key;";

                    // Order matters: the table must exist before the three inserts, and all three
                    // finish before the sorted copy below.
                    obj_dbQueryEngine.RunQuery(strQry_CreatewifitempstatesummaryTable);
                    obj_dbQueryEngine.RunQuery(strQry_InsertwifitempstatesummaryTable);
                    obj_dbQueryEngine.RunQuery(strQry_InsertwifitempstatesummaryTable2);
                    obj_dbQueryEngine.RunQuery(strQry_InsertwifitempstatesummaryTable3);

                    // Copying into a fresh table in time order makes rowid follow
                    // measurement_time. At equal timestamps, datatype 0 markers get the lower
                    // rowid. The state and AP queries rely on rowid + 1 being the next event.
                    String strQry_CreatewifistatesummaryTable = "create table wifi_state_summary (measurement_time datetime, wifi_state varchar(255), session_id int, datatype int);";
                    String strQry_InsertwifistatesummaryTable = @"insert into wifi_state_summary 
																SELECT  measurement_time, 
                                                                        wifi_state,
                                                                        session_id,
                                                                        datatype
                                                                from tmp_wifi_state_summary a 
                                                                order by a.measurement_time asc, a.datatype asc;";

                    obj_dbQueryEngine.RunQuery(strQry_CreatewifistatesummaryTable);
                    obj_dbQueryEngine.RunQuery(strQry_InsertwifistatesummaryTable);

                    // When unknown state values were counted, the state report is skipped and only
                    // an error is logged. wifi_state_summary has already been built, so the AP
                    // section can still read it.
                    if (Convert.ToInt32(odt_noofrows.Rows[0]["no_of_rows"]) > 0)
                    {
                        LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.REPORT_INVALID_CONFIGURATION, "Wifi state contains invalid data");
                    }
                    else
                    {
                        //Wifi state
                        String strQry_Select_WifiState = @"select 
				strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
				strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
				strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
				strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local,
				strftime('%Y-%m-%d %H:%M:%f',ts) as ts,
				wifi_state,
				duration
				from
				(
					select 
						a.wifi_state,
						a.measurement_time as ts,
						d.interval_start_utc,
						d.interval_end_utc,
						d.interval_start_local,
						d.interval_end_local,
						IFNULL(strftime('%s', datetime(b.measurement_time)) - strftime( '%s', datetime(a.measurement_time)), strftime('%s', datetime(d.interval_end_local)) - strftime( '%s', datetime(a.measurement_time))) as duration
					from
					(
						select rowid as row_num, session_id, measurement_time, wifi_state, datatype from wifi_state_summary order by measurement_time asc
					) a
					left join
					(
						select rowid as row_num, session_id, measurement_time, wifi_state, datatype from wifi_state_summary order by measurement_time asc
					) b
					on
						a.row_num + 1 = b.row_num
					and
						a.session_id = b.session_id
					inner join
						valid_session_ids c
					on
						a.session_id = c.session_id
				    cross join
				        analysis_interval d
					where 
						a.datatype != 0
				) a
				order by 
					ts asc;";

                        // Each state row's duration is the gap to the next rowid in the same
                        // session. If there is no such row, it falls back to interval_end_local
                        // minus the row's time. For example, CONNECTED at 10:00:00 followed by a
                        // power-down at 10:05:00 gives 300 seconds. Marker rows with datatype 0
                        // only serve as the next row.
                        DataTable odt_WifiState = new DataTable();
                        odt_WifiState = obj_dbQueryEngine.RetrieveTableData(strQry_Select_WifiState);

                        //filtering rows
                        for (int i = odt_WifiState.Rows.Count - 1; i >= 0; i--)
                        {
                            // The same two address patterns as the card filter, here applied to
                            // the state value. Rows whose state looks like an address are dropped.
                            bool matchesMacAddress = Regex.IsMatch(odt_WifiState.Rows[i]["wifi_state"].ToString(), @"^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$");
                            bool matchesMacAddressWinFormat = Regex.IsMatch(odt_WifiState.Rows[i]["wifi_state"].ToString(), @"^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
                            if (matchesMacAddress || matchesMacAddressWinFormat)
                            {
                                odt_WifiState.Rows[i].Delete();
                            }
                        }
                        // Commits the deletions before the table is logged.
                        odt_WifiState.AcceptChanges();
                        

                        /* logging the results */
                        LogQueryResultsConfig obj_logqueryState = new LogQueryResultsConfig();
                        obj_logqueryState.Prefix = options.SystemGuid;
                        obj_logqueryState.DirectoryPath = options.CollectorDataLocation;
                        obj_logqueryState.FilenamePrefix = "V8WiFiSTATE";
                        // Written with the V8WiFiSTATE prefix; the Execute overview covers the
                        // error path.
                        obj_dbQueryEngine.logDataTableResults(obj_logqueryState, odt_WifiState);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this block, including the shared wifi_state_summary build,
                    // lands here. It leaves the AP section without that table, so the AP section
                    // also fails and logs.
                    LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.REPORT_INVALID_CONFIGURATION, "Exception while running WiFi state: " + ex.ToString() + "V8WiFiSTATE");
                }
                #endregion Wifi state

                #region Wifi error
                //wifi error - Setting up wifi error summary
                try
                {
                    //db time and close from db session meta data within valid boundaries
                    String strQry_CreatewifierrorsummaryTable = "create table wifi_error_summary(session_id,dt, error_string, ap_id, cnt_errors)";
                    // Pairs interface error strings with BSSID values from the same input library
                    // and session; the two are not matched by time. The error rows come from the
                    // attached database. ap is characters 10 through 17 of the BSSID, so
                    // aa:bb:cc:dd:ee:ff yields dd:ee:ff. Counts are grouped per calendar day,
                    // error string and that substring.
                    String strQry_InsertwifierrorsummaryTable = @"insert into wifi_error_summary SELECT c.session_id,(c.measurement_time) as dt, c.value as error_string, 
                        substr(e.value,10,8) as ap, count(*) as error_count from IDC_DATABASE.input_libraries a inner join IDC_DATABASE.inputs b 
                        on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID inner join IDC_DATABASE.inputs d on a.ID_INPUT_LIBRARY = d.ID_INPUT_LIBRARY 
                        and a.SESSION_ID = d.SESSION_ID inner join IDC_DATABASE.counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and c.SESSION_ID = b.SESSION_ID 
                        inner join IDC_DATABASE.counters_STRING_TIME_DATA e on d.ID_INPUT = e.ID_INPUT and e.SESSION_ID = d.SESSION_ID 
                        where a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:ERROR::' and d.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' 
                        group by date(c.measurement_time), c.value, substr(e.value,10,8) order by c.measurement_time";

                    // wifi_error_summary is declared without column types, so stored values keep
                    // whatever type the select produced.
                    obj_dbQueryEngine.RunQuery(strQry_CreatewifierrorsummaryTable);
                    obj_dbQueryEngine.RunQuery(strQry_InsertwifierrorsummaryTable);

                    // Only sessions found in valid_session_ids reach the report, and each row
                    // repeats the analysis interval bounds.
                    String strQry_Select_WifiError = @"select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
                        strftime('%Y-%m-%d %H:%M:%S',dt) as ts, error_string, ap_id, cnt_errors from wifi_error_summary a inner join valid_session_ids c on a.session_id=c.session_id cross join analysis_interval";
                   
                    // Each row's error string and ap_id are checked by the filter below.
                    DataTable odt_WifiError = new DataTable();
                    odt_WifiError = obj_dbQueryEngine.RetrieveTableData(strQry_Select_WifiError);

                    //filtering rows
                    for (int i = odt_WifiError.Rows.Count - 1; i >= 0; i--)
                    {
                        // A row is removed if its error string looks like a colon- or
                        // hyphen-separated address.
                        bool regexp_error_string = Regex.IsMatch(odt_WifiError.Rows[i]["error_string"].ToString(), @"^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$");
                        bool regexp_error_string_win = Regex.IsMatch(odt_WifiError.Rows[i]["error_string"].ToString(), @"^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
                        // ap_id must be exactly three colon-separated pairs. A BSSID shorter than
                        // 17 characters yields a shorter substring and is dropped by the negated
                        // check below.
                        bool regexp_ap_id = Regex.IsMatch(odt_WifiError.Rows[i]["ap_id"].ToString(), @"^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$");
                        // Either an address-like error string or a malformed ap_id removes the
                        // row.
                        if (regexp_error_string || regexp_error_string_win || !regexp_ap_id)
                        {
                            odt_WifiError.Rows[i].Delete();
                        }
                    }
                    // Commits the deletions before the table is logged.
                    odt_WifiError.AcceptChanges();
                    
                    /* logging the results */
                    LogQueryResultsConfig obj_logqueryerror = new LogQueryResultsConfig();
                    obj_logqueryerror.Prefix = options.SystemGuid;
                    obj_logqueryerror.DirectoryPath = options.CollectorDataLocation;
                    obj_logqueryerror.FilenamePrefix = "V8WiFiERROR";
                    obj_dbQueryEngine.logDataTableResults(obj_logqueryerror, odt_WifiError);
                }
                catch (Exception ex)
                {
                    // Logs the error report failure with the V8WiFiERROR tag; the AP section still
                    // runs.
                    LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.REPORT_INVALID_CONFIGURATION, "Exception while running WiFi error: " + ex.ToString() + "V8WiFiERROR");
                }
                #endregion Wifi error

                #region Wifi ap

                //wifi ap - Setting up wifi_ap_summary table
                try
                {
                    //db_time and close from db session meta data within valid boundaries
                    if (Convert.ToInt32(odt_noofrows.Rows[0]["no_of_rows"]) > 0)
                    {
                        // Uses the same unknown-state count as the state section; when it is
                        // non-zero, no AP table is created or written.
                        LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.REPORT_INVALID_CONFIGURATION, "Wifi ap contains invalid data");
                    }
                    else
                    {
                        // The columns follow the select column order in the insert below: the
                        // pivoted AP values first, then the duration taken from the state
                        // timeline.
                        String strQry_CreatewifiapsummaryTable = @"CREATE TABLE wifi_ap_summary (
												interval_start_utc datetime,
												interval_end_utc datetime,
												interval_start_local datetime,
												interval_end_local datetime, 
												ts datetime, 
												wifi_state varchar(255), 
												ap_id varchar(20),
												full_ap_id varchar(50), 
												security int, 
												link_speed int, 
												cypher_algorithm int, 
												authentication_algorithm int, 
												rss int, 
												duration int);";
                        // Builds one row per measurement_time and session where numeric AP
                        // counters, a BSSID and a CONNECTED state all share the exact timestamp.
                        // ap_id keeps the first 8 BSSID characters, and full_ap_id keeps the whole
                        // BSSID. The inner join to o picks durations from wifi_state_summary rows
                        // matched on the same second and state. Here the next-row pairing does not
                        // check the session, and the fallback uses the session's close_time_local.
                        String strQry_InsertwifiapsummaryTable = @"insert into wifi_ap_summary
						select i.*,o.duration as duration 
                        from (select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
                        strftime('%Y-%m-%d %H:%M:%f',a.measurement_time) as ts, max(case when d.input_description = 'NET:WIFI:INTERFACE:STATE::' then d.value else '' end) as wifi_state,
                        max(case when b.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' then substr(b.value,1,8) else '' end) as ap_id, 
						max(case when b.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' then b.value else '' end) as full_ap_id,
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\SECURITY::' then a.value else 0 end) as security, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:' then a.value else  0 end ) as link_speed, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::' then a.value else 0 end ) as cypher_algorithm, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::' then a.value else 0 end) as authentication_algorithm, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\LEVEL:%:' then a.value else 0 end) as rss 
                        from 
						(select a.SESSION_ID, c.measurement_time, b.input_description, c.value from input_libraries a 
						inner join 
							inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
						inner join 
							counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
						where a.name = 'WIFI' and b.input_description in ('NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::', 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::', 'NET:WIFI:AP:CONNECTED\SECURITY::', 'NET:WIFI:AP:CONNECTED\LEVEL:%:', 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:')) a 
						inner join 
						(select a.SESSION_ID, d.measurement_time, b.input_description,d.value from input_libraries a inner join inputs b 
							on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID inner join  counters_STRING_TIME_DATA d 
							on b.ID_INPUT = d.ID_INPUT and b.SESSION_ID = d.SESSION_ID 
							where b.input_description in ('NET:WIFI:AP:CONNECTED\BSSID::')) b 
						on a.measurement_time = b.measurement_time and a.SESSION_ID = b.SESSION_ID 
						inner join
						(select a.SESSION_ID, d.measurement_time, b.input_description, d.value 
							from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
							inner join counters_STRING_TIME_DATA d on b.ID_INPUT = d.ID_INPUT and b.SESSION_ID = d.SESSION_ID 
							where b.input_description in ('NET:WIFI:INTERFACE:STATE::') and value='CONNECTED') d 
						on a.measurement_time = d.measurement_time and a.SESSION_ID = d.SESSION_ID 
						inner join valid_session_ids c  on c.session_id = d.session_id  cross join analysis_interval
						group by a.measurement_time, a.SESSION_ID) i 
						inner join
						(select 
						d.interval_start_utc,
                            d.interval_end_utc,
                            d.interval_start_local,
                            d.interval_end_local,
							a.measurement_time as ts,a.wifi_state,
						IFNULL(strftime('%s', datetime(b.measurement_time)) - strftime( '%s', datetime(a.measurement_time)),strftime('%s', datetime(c.close_time_local)) - strftime( '%s', datetime(a.measurement_time))) as duration 
							from 
							(select rowid as row_num,session_id,measurement_time, wifi_state from wifi_state_summary order by measurement_time asc) a 
							left join 
							(select rowid as row_num, session_id,measurement_time, wifi_state  from wifi_state_summary order by measurement_time asc) b 
							on a.row_num + 1 = b.row_num 
							inner join valid_session_ids c on a.session_id=c.session_id cross join analysis_interval d) o 
						on strftime('%Y-%m-%d %H:%M:%S',i.ts)= strftime('%Y-%m-%d %H:%M:%S',o.ts) and i.wifi_state=o.wifi_state;";

                        // Appends a counter to each ap_id: the number of distinct full BSSIDs with
                        // the same prefix up to this timestamp, compared with cast(ts as date).
                        // Two different full BSSIDs seen so far under aa:bb:cc give aa:bb:cc@2.
                        String strQry_Supp_Select_Wifiap = @"select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
					strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
					strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
					strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
					strftime('%Y-%m-%d %H:%M:%f',ts) as ts,
					wifi_state,
					ap_id||'@'||(select count(distinct full_ap_id) from wifi_ap_summary t2 where t2.ts <= t1.ts and cast(t2.ts as date)=cast(t1.ts as date) and t2.ap_id=t1.ap_id) as ap_id,
					security, 
					link_speed, 
					cypher_algorithm, 
					authentication_algorithm, 
					rss, 
					duration
					from wifi_ap_summary t1
					order by ts ;";

                        // The summary table is created and filled before the supplementary select
                        // reads it, because that select counts BSSIDs inside
                        // wifi_state_summary-derived rows.
                        obj_dbQueryEngine.RunQuery(strQry_CreatewifiapsummaryTable);
                        obj_dbQueryEngine.RunQuery(strQry_InsertwifiapsummaryTable);

                        DataTable odt_Wifiap = new DataTable();
                        // The counter subquery runs once per row against the whole summary table.
                        odt_Wifiap = obj_dbQueryEngine.RetrieveTableData(strQry_Supp_Select_Wifiap);

                        //filtering rows
                        for (int i = odt_Wifiap.Rows.Count - 1; i >= 0; i--)
                        {
                            // Only one digit may follow '@'. Once ten or more distinct BSSIDs
                            // share a prefix, the counter has two digits and those rows are
                            // removed.
                            bool matchesMacAddress = Regex.IsMatch(odt_Wifiap.Rows[i]["ap_id"].ToString(), @"^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}@[0-9]$");
                            if (!matchesMacAddress) //wifi_ap_id should be in hexadecimal format with single digits ":" restricted
                            {
                                odt_Wifiap.Rows[i].Delete();
                            }
                        }
			            // Commits the deletions so the enum mapping below only visits kept rows.
			            odt_Wifiap.AcceptChanges();

                        //update header values
                        odt_Wifiap.Columns.Add("Cypher Algorithm");
                        // Readable names are added as new columns because the numeric columns keep
                        // their integer values.
                        odt_Wifiap.Columns.Add("Authentication Algorithm");

                        // Looks up the enum member whose value equals the stored number; numbers
                        // not defined in the enum give a null name.
                        foreach (DataRow row in odt_Wifiap.Rows)
                        {
                            row["Cypher Algorithm"] = Enum.GetName(typeof(_intel_wifi_cypher_algorithms), row["cypher_algorithm"]);
                            row["Authentication Algorithm"] = Enum.GetName(typeof(_intel_wifi_authentification_algorithms), row["authentication_algorithm"]);
                        }

                        // After the names are filled, the raw numeric columns are dropped.
                        // Duration is dropped too, even though it was used to join the summary.
                        odt_Wifiap.Columns.Remove("cypher_algorithm");
                        odt_Wifiap.Columns.Remove("authentication_algorithm");
                        odt_Wifiap.Columns.Remove("duration");

                        // Twelve columns remain after the additions and removals, and ordinals 0
                        // through 11 set the full output order.
                        odt_Wifiap.Columns["interval_start_utc"].SetOrdinal(0);
                        odt_Wifiap.Columns["interval_end_utc"].SetOrdinal(1);
                        odt_Wifiap.Columns["interval_start_local"].SetOrdinal(2);
                        odt_Wifiap.Columns["interval_end_local"].SetOrdinal(3);
                        odt_Wifiap.Columns["ts"].SetOrdinal(4);
                        odt_Wifiap.Columns["wifi_State"].SetOrdinal(5);
                        odt_Wifiap.Columns["ap_id"].SetOrdinal(6);
                        odt_Wifiap.Columns["security"].SetOrdinal(7);
                        odt_Wifiap.Columns["link_speed"].SetOrdinal(8);
                        odt_Wifiap.Columns["Cypher Algorithm"].SetOrdinal(9);
                        odt_Wifiap.Columns["Authentication Algorithm"].SetOrdinal(10);
                        odt_Wifiap.Columns["rss"].SetOrdinal(11);

                        /* logging the results */
                        LogQueryResultsConfig obj_logqueryap = new LogQueryResultsConfig();
                        obj_logqueryap.Prefix = options.SystemGuid;
                        obj_logqueryap.DirectoryPath = options.CollectorDataLocation;
                        obj_logqueryap.FilenamePrefix = "V8WiFiAP";
                        // Written with the V8WiFiAP prefix after the columns are renamed and
                        // reordered.
                        obj_dbQueryEngine.logDataTableResults(obj_logqueryap, odt_Wifiap);
                    }
                }
                catch (Exception ex)
                {
                    // Logs the AP report failure with the V8WiFiAP tag; this is the last report
                    // section.
                    LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.REPORT_INVALID_CONFIGURATION, "Exception while running WiFi AP: " + ex.ToString() + "V8WiFiAP");
                }
                #endregion Wifi ap
            }
            catch (Exception ex)
            {
                // Catches failures in the shared setup: opening, attaching, the session tables,
                // the view and the unknown-state count. Any such failure skips all four reports.
                LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.REPORT_INVALID_CONFIGURATION, "Exception while running WiFi analyzer task: " + ex.ToString());
            }
            finally
            {
                // Runs on success or failure. The check covers a constructor that threw before the
                // engine was assigned.
                if (obj_dbQueryEngine != null)
                {
                    obj_dbQueryEngine.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// Authentication algorithm codes. In the AP report, each stored integer is shown as the
        /// member name with that value.
        /// </summary>
        private enum _intel_wifi_authentification_algorithms
        {
            UNKNOWN = 0,
            OPEN = 1,
            SHARED_KEY_80211 = 2,
            WPA = 3,
            PSK = 4,
            WPA_NONE = 5,
            RSNA = 6,
            RSNA_PSK = 7
        };

        /// <summary>
        /// Cypher algorithm codes, used the same way to fill the Cypher Algorithm column; values 0
        /// through 7 are defined.
        /// </summary>
        private enum _intel_wifi_cypher_algorithms
        {
            UNKNOWN = 0,
            NONE = 1,
            WEP40 = 2,
            TKIP = 3,
            CCMP = 4,
            WEP104 = 5,
            WPA_USE_GROUP = 6,
            WEP = 7,
        };
    }
}
