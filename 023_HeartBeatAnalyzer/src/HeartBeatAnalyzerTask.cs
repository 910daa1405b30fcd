/*
 * Builds per-day heartbeat coverage reports for one collection run by staging SQL tables inside
 * the heartbeat SQLite database. Execute opens that database, attaches the IDC database, sorts
 * sessions into valid and invalid sets by their metadata timestamps, and derives one analysis
 * window from all sessions. It then cuts that window into local calendar days, counts heartbeat
 * samples per day for task and service inputs, and writes both result tables through the query
 * engine's logger. The steps must run in this order because each query reads tables or views made
 * by earlier ones. Any exception is logged, and the connection is closed whenever the engine was
 * created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using AnalyzerTask;
using static Intel.DCA.Common.SvcLogger;
using Intel.DCA.Common;

namespace HeartBeatAnalyzer
{

    /// <summary>
    /// Analyzer task whose work all happens in Execute; it keeps no fields of its own between
    /// calls.
    /// </summary>
    public class HeartBeatAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Name this task always passes to the base constructor.
        /// </summary>
        public const string ID = "HeartBeatAnalyzerTask";
        /// <summary>
        /// Forwards the dependency list and optional parameter string unchanged to the base, with
        /// ID as the task name.
        /// </summary>
        public HeartBeatAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString) {}
        
        /// <summary>
        /// Runs the whole analysis against options.CollectorDataLocation and
        /// options.IdcDatabaseFilename. It creates new tables and a view without IF NOT EXISTS, so
        /// the heartbeat file must not already hold them; otherwise the first create throws, and
        /// the catch below logs it.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Starts as null so the finally block can tell whether there is a connection to close.
            var engine = default(DBQueryEngine);
            
            try
            {
                engine = new DBQueryEngine();
				// The heartbeat database is expected under a fixed file name in the collector data
				// folder, and the tables created below land in this file.
				string heartbeatFilename = Path.Combine( options.CollectorDataLocation, "heartbeat.atldb" );	
				engine.InitDBConnection(heartbeatFilename, options.Logger);
					
				/* Attach both IDC and Heartbeat */
				string query = "ATTACH '" + (options.IdcDatabaseFilename ?? "").Replace("'", "''") + "' AS IDC_DATABASE";
				// Single quotes in the path are doubled so the name stays one SQL string literal,
				// and a null filename becomes an empty name instead of throwing here. Later
				// queries reach the IDC metadata through the alias IDC_DATABASE.
				engine.RunQuery( query );	

				//Get V8 system name
				string v8Name = null;
				// Looks up the system name for options.SystemGuid; the result is used only as the
				// Prefix of both logged result tables.
				engine.GetV8RowHeader ( options.SystemGuid, out v8Name, '\u0001' );	
				
				// valid_session_ids table
				string valid_sessions = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";

				// A session is valid when db_meta_data has non-null rows for all four open/close
				// keys and its UTC close is more than 180 seconds after its UTC open. Subquery a
				// counts those rows per session, and the count must equal 4. Subquery b pivots the
				// key/value rows into one column per key, with max() picking the non-null value.
				// Example: open at 10:00:00 and close at 10:03:00 gives 180, which is excluded,
				// while a close at 10:03:01 gives 181 and is kept.
				string valid_sessions_query =@"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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
					
                // valid_session_ids must be filled before the invalid-session query and the
                // all_session_ids insert, because both read it.
                engine.RunQuery(valid_sessions);
				engine.RunQuery(valid_sessions_query);
                
				//tmp_all_session_ids
				string tmp_all_session = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";
				
				// Unlike valid_session_ids, this pivot keeps every session, including those with
				// missing or null keys. It stores the raw value strings without datetime()
				// normalization, and only the analysis_interval view reads it.
				string tmp_all_session_query =@"insert into tmp_all_session_ids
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
				
				engine.RunQuery(tmp_all_session);
				engine.RunQuery(tmp_all_session_query);
				
				//	analysis_intervval
				string metedata_anaysis_query = @"create view analysis_interval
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
				
				// The view takes the earliest UTC open and latest UTC close over all sessions,
				// comparing the raw strings. It then joins back to find the local open time of the
				// session that opened first and the local close time of the session that closed
				// last. If either join finds no exact match, or there are no sessions, the view is
				// empty, and every later cross join with it yields no rows. limit 1 keeps at most
				// one row when several sessions share an extreme. As a view, it is recomputed on
				// each read.
				engine.RunQuery(metedata_anaysis_query);
				
				//invalid_session_ids
				string invalid_sessions = @"create table invalid_session_ids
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
				
				// Reads the IDC copy of db_meta_data and keeps every session whose id is absent
				// from valid_session_ids. The reason follows interval_sec: null when either UTC
				// timestamp is missing or unparsable by datetime(), negative when close precedes
				// open, and under 180 for short sessions. A session of exactly 180 seconds, or one
				// long enough but missing a local key, matches no case and gets a NULL reason. The
				// cross-joined subquery aggregates without grouping, so it yields exactly one row.
				// Every invalid session gets the valid sessions' overall UTC span, or NULL when
				// there are none.
				string invalid_session_query  = @"insert into invalid_session_ids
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
				
				// Must follow the valid_session_ids insert, since both the NOT IN filter and the
				// span subquery read that table.
				engine.RunQuery(invalid_sessions);
				engine.RunQuery(invalid_session_query);

				// all_session_ids table 

				string create_all_sessions = @"create table all_session_ids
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

				// Each invalid session is paired with the single analysis_interval row, so the
				// window columns repeat on every session row; 'invalid' marks the set, and the
				// computed reason is carried over.
				string invalid_insert_sessions_query = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                            ( 
                                                            invalid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";
				
				// Valid sessions get the same window columns, 'valid' as the marker, and an empty
				// string rather than NULL as the reason.
				string valid_insert_sessions_query = @"insert into all_session_ids
                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid','' from
                                                        ( 
                                                        valid_session_ids
                                                        cross join 
                                                        analysis_interval
                                                        )";
                // is_valid in this table is the only thing the sample queries below use to split
                // on-time into valid and invalid.
                engine.RunQuery(create_all_sessions);
                engine.RunQuery(invalid_insert_sessions_query);
				engine.RunQuery(valid_insert_sessions_query);
				

				// tmp_s0_ts
				string tmp_s0_ts_table = @"create table tmp_s0_ts
											(
												ts datetime
											);";

				// The local start and end of the window become the first and last boundaries of
				// the day split.
				string tmp_s0_ts_start = @"insert into tmp_s0_ts
													select
														interval_start_local
													from
														analysis_interval;";

				string tmp_s0_ts_end = @"insert into tmp_s0_ts
													select
														interval_end_local
													from
														analysis_interval;";
			
				// Adds each local midnight after the start, up to the end's date, as an extra
				// boundary. The anchor yields the day after the start only when the window spans
				// at least one whole day, and NULL otherwise; each recursive step adds a day while
				// x is before the end's date. Example: a start on day D at 10:00 and an end on D+2
				// at 15:00 differ by 2.2 days, so the anchor is D+1. The step then adds D+2 and
				// stops, because D+2 is not before D+2.
				string tmp_s0_ts_query = @"insert into tmp_s0_ts
											WITH RECURSIVE
											  cnt(x) AS (
											     SELECT 
													case when cast( julianday( interval_end_local ) - julianday( interval_start_local ) as int) > 0 then date( interval_start_local, '+1 day' ) end from analysis_interval
											     UNION ALL
											     SELECT date( x, '+1 day' ) FROM cnt, analysis_interval where x < date( interval_end_local )
											  )
											SELECT x FROM cnt;";

				// Removes the NULL the anchor yields for a window shorter than a day, such as
				// 10:00 to 09:00 the next day (0.96 days casts to 0). That leaves just the two
				// window ends as boundaries.
				string tmp_s0_ts_delete = @"delete from tmp_s0_ts
										where ts is NULL;";

				engine.RunQuery(tmp_s0_ts_table);
				engine.RunQuery(tmp_s0_ts_start);
				engine.RunQuery(tmp_s0_ts_end);
				engine.RunQuery(tmp_s0_ts_query);
				engine.RunQuery(tmp_s0_ts_delete);

				// tmp_s0_ts_order
				string tmp_s0_ts_order_table = @"create table tmp_s0_ts_order
								(
									ts datetime
								);";

				// Copies the boundaries into a fresh table in ascending order, so rowid follows
				// sort order; the pairing join below depends on this. A date-only string such as
				// D+2 sorts before the same day's timestamps that carry a time.
				string tmp_s0_ts_order = @"insert into tmp_s0_ts_order
											select ts from tmp_s0_ts order by ts asc;";

				engine.RunQuery(tmp_s0_ts_order_table);
				engine.RunQuery(tmp_s0_ts_order);

				// tmp_dt_duration
				string tmp_dt_duration_table = @"create table tmp_dt_duration
													(
														dt datetime,
														duration float
													);";

				// Pairs each boundary with the next one by rowid, giving one row per gap, labelled
				// with the date of the earlier boundary and its length in seconds. Continuing the
				// example: D 10:00 to D+1 gives 50400, D+1 to D+2 gives 86400, and D+2 to D+2
				// 15:00 gives 54000. The last boundary has no successor and starts no row.
				string tmp_dt_duration = @"insert into tmp_dt_duration
											select 
												date(a.ts) as dt,
												strftime( '%s', b.ts ) - strftime( '%s', a.ts ) as duration
											from
												tmp_s0_ts_order a
											inner join	
												tmp_s0_ts_order b
											on
												a.rowid + 1 = b.rowid;";

				engine.RunQuery(tmp_dt_duration_table);
				engine.RunQuery(tmp_dt_duration);

				// For each day row of tmp_dt_duration, this reports how much heartbeat on-time
				// fell in valid and in invalid sessions. Innermost, each session's distinct
				// measurement times per day are counted for inputs matching the pattern; LIKE
				// without wildcards is a whole-string, case-insensitive ASCII match. Counts are
				// then summed per day and validity, and max(case ...) pivots those rows into two
				// columns. Each sample adds 5, so 720 samples on an 86400-second day give 3600,
				// which is about 4.17 percent. The left join keeps days with no samples as 0.
				string query1 = @"select 
											        		strftime('%Y-%m-%d %H:%M:%S',a.dt) as dt,
											        		a.duration,
										        		ifnull(b.valid_on_time,0) as valid_session_on_time,
										        		ifnull((b.valid_on_time/a.duration)*100,0) as valid_session_pcnt_on_time,
															ifnull(b.invalid_on_time,0) as invalid_session_on_time,
															ifnull((b.invalid_on_time/a.duration)*100,0) as invalid_session_pcnt_on_time
													from tmp_dt_duration a
													left join
													(select d.dt as dt, 
													max(case when is_valid = 'valid' then ifnull(d.samples_count*5,0) else 0 end) valid_on_time,
													max(case when is_valid = 'invalid' then ifnull(d.samples_count*5,0) else 0 end) invalid_on_time
														from
														(select dt, sum(samples_count) as samples_count, is_valid
														from
														(select date(measurement_time) as dt, count(distinct a.measurement_time) as samples_count, is_valid, b.session_id
														from counters_ull_time_data a
													        inner join inputs b
													        on a.id_input = b.id_input and a.session_id=b.session_id
															inner join all_session_ids c
															on c.session_id=b.session_id
													        where b.input_description like 'HEART::BEAT:TASK::'
													        group by date(measurement_time), is_valid, b.session_id) s
														group by s.dt, is_valid) d 
														group by d.dt) b
													on a.dt=b.dt;";
				
				// The empty DataTable made here is replaced by the one RetrieveTableData returns.
				DataTable results1 = new DataTable();
				results1 = engine.RetrieveTableData(query1);
				
				// Task results go to the collector data folder under the V8HEART_BEAT_TASK file
				// prefix, tagged with the system name.
				LogQueryResultsConfig logparams1 = new LogQueryResultsConfig();
				logparams1.Prefix = v8Name;
			    logparams1.DirectoryPath = options.CollectorDataLocation;
			    logparams1.FilenamePrefix = "V8HEART_BEAT_TASK";
			    engine.logDataTableResults(logparams1, results1);
				
				// Same as query1 except that it selects inputs described as HEART::BEAT:SERVICE::,
				// so both reports share the same day rows and durations.
				string query2 = @"select 
											        		strftime('%Y-%m-%d %H:%M:%S',a.dt) as dt,
											        		a.duration,
										        		ifnull(b.valid_on_time,0) as valid_session_on_time,
										        		ifnull((b.valid_on_time/a.duration)*100,0) as valid_session_pcnt_on_time,
															ifnull(b.invalid_on_time,0) as invalid_session_on_time,
															ifnull((b.invalid_on_time/a.duration)*100,0) as invalid_session_pcnt_on_time
													from tmp_dt_duration a
													left join
													(select d.dt as dt, 
													max(case when is_valid = 'valid' then ifnull(d.samples_count*5,0) else 0 end) valid_on_time,
													max(case when is_valid = 'invalid' then ifnull(d.samples_count*5,0) else 0 end) invalid_on_time
														from
														(select dt, sum(samples_count) as samples_count, is_valid
														from
														(select date(measurement_time) as dt, count(distinct a.measurement_time) as samples_count, is_valid, b.session_id
														from counters_ull_time_data a
													        inner join inputs b
													        on a.id_input = b.id_input and a.session_id=b.session_id
															inner join all_session_ids c
															on c.session_id=b.session_id
													        where b.input_description like 'HEART::BEAT:SERVICE::'
													        group by date(measurement_time), is_valid, b.session_id) s
														group by s.dt, is_valid) d 
														group by d.dt) b
													on a.dt=b.dt;";
				
				DataTable results2 = new DataTable();
				results2 = engine.RetrieveTableData(query2);
				
				// Service results go to the same folder under their own file prefix.
				LogQueryResultsConfig logparams2 = new LogQueryResultsConfig();
				logparams2.Prefix = v8Name;
			    logparams2.DirectoryPath = options.CollectorDataLocation;
			    logparams2.FilenamePrefix = "V8HEART_BEAT_SERVICE";
			    engine.logDataTableResults(logparams2, results2);  
				
            }
            catch (Exception exp)
            {
                // A failure at any step is logged with the generic analyzer error code and not
                // rethrown, so Execute returns normally to its caller.
                LogAtlMessage(LogLevel.Error, AtlErrorCodes.HL_ANALYZER_GENERIC_ERROR, "Exception while running heart beat analyzer task: " + exp.ToString(), "V8Heart_Beat");
            }
			finally
			{
				// Runs whether or not a step failed; engine is still null only when the
				// DBQueryEngine constructor threw.
				if( engine != null )
					engine.CloseDBConnection();
			}
        } 
    }
}
