/*
 * Builds session bookkeeping tables in a separate battery.atldb SQLite database and writes a
 * V8BATTINFO file of battery chemistry, capacities and count per session. The IDC database is
 * attached as IDC_DATABASE. A sequence of statements, each reading what earlier ones built, splits
 * its sessions into valid and invalid ones, derives one overall analysis interval and merges both
 * sets into all_session_ids. The battery query then joins the raw battery counters to those
 * tables, and LogQueryResults writes its rows. Any failure stops the sequence and is logged, and
 * the connection is closed in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DCA.Common;
using System.IO;

namespace AnalyzerTask
{
    public class StaticBatteryAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "StaticBatteryAnalyserTask";

        /// <summary>
        /// The ID constant is passed to the base class as the task identifier, together with the
        /// dependency list and optional parameter string.
        /// </summary>
        public StaticBatteryAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Returns nothing; errors are reported only through LogAtlMessage, never thrown to the
        /// caller.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try block so the finally block can close the connection
            // whatever step failed.
            DBQueryEngine query = null;
            // Battery chemistry, capacities and count are logged together with the analysis interval of each session.
            // For convenience, we log these values from the metrics database as part of this post processing TASKs.
            string query_logbattinfo = @"select strftime('%Y-%m-%d %H:%M:%S',e.interval_start_utc) as interval_start_utc,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_end_utc) as interval_end_utc,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_start_local) as interval_start_local,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_end_local) as interval_end_local, 
					a.measurement_time as ts,b.private_data as private_data,
					max( case when b.input_description = 'ACPI-BATTERY:::CHEMISTRY::' then b.value else 'NA' end ) as chemistry,
                    max( case when a.input_description = 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:' then a.value else 0 end ) as designed_capacity,
                    max( case when a.input_description = 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:' then a.value else 0 end ) as full_charge_capacity,
                    max( case when c.input_description = 'ACPI-BATTERY:::BATTERY_COUNT::' then c.value else 0 end ) as battery_count 
                    from 
					(select a.SESSION_ID,
                    datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and  a.SESSION_ID = b.SESSION_ID 
                    inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID
                    where b.input_description = 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:' or b.input_description = 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:') a
					left join
					(select a.SESSION_ID,datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                    inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                    where a.name = 'ACPI-BATTERY') b 
					on a.measurement_time=b.measurement_time and a.private_data = b.private_data
                    left join
					(select a.SESSION_ID,datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                    inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                    where b.input_description = 'ACPI-BATTERY:::BATTERY_COUNT::') c		
					on a.measurement_time=c.measurement_time 
					INNER join all_session_ids e on e.session_id = a.session_id  
                    cross join analysis_interval
					group by  e.session_id,b.measurement_time, b.private_data";

            // Create a separate Atl database to store results. Separate database helps to isolate data between analyzers.
            // IDC database is shared by the modules so it will get confusing if we store results of analyzer in it.
            try
            {
                query = new DBQueryEngine();
                // The results database sits in the collector data folder. The tables below are
                // created without IF NOT EXISTS, so a battery.atldb already holding them makes the
                // first create throw and the task end in the catch block.
                string atlDatabase = Path.Combine(options.CollectorDataLocation, "battery.atldb");
                query.InitDBConnection(atlDatabase, options.Logger);

                // Attach IDC database and execute queries
                string attach_query = "ATTACH '" + (options.IdcDatabaseFilename ?? "").Replace("'", "''") + "' AS IDC_DATABASE";
                // Single quotes in the path are doubled so it stays one SQL string literal, and a
                // null filename becomes an empty string. After attaching, unqualified names such
                // as db_meta_data that do not exist in battery.atldb resolve to the IDC database,
                // following SQLite's name lookup order.
                query.RunQuery(attach_query);

                // Sessions whose metadata has all four open and close times set and which last
                // more than 180 seconds.
                string create_stmt1 = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";

                // Subquery a counts the non-null rows among the four keys and requires exactly 4.
                // Subquery b pivots key/value rows into one row per session with max(case...),
                // which ignores the NULLs from other keys. strftime('%s') turns each UTC time into
                // epoch seconds, so 10:00:00 to 10:05:00 gives 300 and qualifies, while 10:00:00
                // to 10:02:00 gives 120 and does not.
                string insert_stmt1 = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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

                // valid_session_ids must be filled before insert_stmt4, which picks out the
                // sessions not in it.
                query.RunQuery(create_stmt1);
                query.RunQuery(insert_stmt1);

                string create_stmt2 = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";

                // The same four keys pivoted for every session, with no validity filter and with
                // the raw text values rather than datetime(); in this task only analysis_interval
                // reads it.
                string insert_stmt2 = @"insert into tmp_all_session_ids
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

                query.RunQuery(create_stmt2);
                query.RunQuery(insert_stmt2);

                // One row spanning the earliest open and latest close across all sessions, with
                // local times taken from the sessions holding those extremes. min and max compare
                // the stored values as text. If several sessions share an extreme, the joins give
                // several rows and limit 1 keeps one. If every open or every close time is NULL,
                // the joins match nothing and the view is empty, since NULL never equals anything.
                string create_stmt3 = @"create view analysis_interval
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
                // As a view it is evaluated anew each time the inserts and the battery query below
                // read it.
                query.RunQuery(create_stmt3);

                string create_stmt4 = @"create table invalid_session_ids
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

                // Every IDC session not in valid_session_ids, with a reason. interval_sec is NULL
                // if either UTC time is absent, negative if close precedes open, and under 180 for
                // short sessions; the case tests them in that order. Each row also carries the
                // earliest open and latest close among valid sessions. An aggregate without GROUP
                // BY always yields one row, so these are NULL when no session is valid and the
                // cross join still keeps every invalid row.
                string insert_stmt4 = @"insert into invalid_session_ids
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

                query.RunQuery(create_stmt4);
                query.RunQuery(insert_stmt4);

                string create_stmt5 = @"create table all_session_ids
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

                // Invalid sessions go in with their reason, valid ones with an empty reason, and
                // every row repeats the analysis interval. analysis_interval has at most one row,
                // so when it is empty both cross joins insert nothing and all_session_ids stays
                // empty.
                string insert_stmt5 = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                            ( 
                                                            invalid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";

                string insert_stmt6 = @"insert into all_session_ids
                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid' as is_valid,'' from
                                                        ( 
                                                        valid_session_ids
                                                        cross join 
                                                        analysis_interval
                                                        )";

                // All earlier tables and the view must exist by now, since these inserts read
                // invalid_session_ids, valid_session_ids and analysis_interval.
                query.RunQuery(create_stmt5);
                query.RunQuery(insert_stmt5);
                query.RunQuery(insert_stmt6);

                // Query battery database and log the result to file
                LogQueryResultsConfig logConfig = new LogQueryResultsConfig();
                // The battery query joins three reads of the IDC counters: capacity readings (a),
                // string values from the ACPI-BATTERY library matched on time and private_data
                // (b), and battery count readings matched on time only (c). Only sessions listed
                // in all_session_ids produce rows, and the cross join with analysis_interval
                // empties the result when the view has no row. Grouping by session,
                // b.measurement_time and b.private_data collapses rows; each max(case...) pivots
                // one input into a column, with rows for other inputs contributing 'NA' or 0.
                logConfig.Query = query_logbattinfo;
                logConfig.Prefix = options.SystemGuid;
                logConfig.DirectoryPath = options.CollectorDataLocation;
                logConfig.FilenamePrefix = "V8BATTINFO";

                // Is called on the same query object whose connection has IDC_DATABASE attached;
                // the battery query's inputs and counters tables are not created in battery.atldb.
                query.LogQueryResults(logConfig);
            }
            catch(Exception exc)
            {
                // Any failure, including a create on an existing table, lands here and skips every
                // later statement.
                LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.DATA_PROCESSING_ERROR, "Exception while running static battery analyzer task: " + exc.ToString(), "V8BATTINFO");
            }
            finally
            {
                // query is non-null once the constructor has run, so the close is attempted even
                // when InitDBConnection or a later statement threw.
                if (query != null)
                {
                    query.CloseDBConnection();
                }
            }
        }
    }
}
