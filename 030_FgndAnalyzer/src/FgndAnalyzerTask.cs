/*
 * Builds a foreground-window usage report for one collection run, plus a list of which sessions
 * are valid, and hands both to the shared DCA query engine for logging. Execute opens the analyzer
 * SQLite database and attaches the collector's IDC database. It then runs a fixed chain of SQL
 * steps, each reading tables made by earlier ones: sessions are filtered, desktop pixel readings
 * become time ranges, foreground samples are merged with those ranges and with power and
 * user-event markers, and consecutive samples are paired to measure how long each process stayed
 * in front. The finally block then writes every known session with a valid or invalid label, even
 * after the main chain fails, and closes the connection. Statement order matters throughout,
 * because several steps rely on the rowid order of freshly filled tables.
 */
using System;
using Intel.DCA.Common;
using System.IO;
using System.Data;
using System.Security.Principal;
using System.Collections.Generic;
using AnalyzerTask;
using System.ServiceProcess;
using System.Linq;

namespace FgndAnalyzer
{
    //******************************************************************
    public class FgndAnalyzerTask : AnalyzerTaskBase
    //******************************************************************
    {
        /// <summary>
        /// Identifier that the constructor passes to AnalyzerTaskBase as this task's name.
        /// </summary>
        public const string ID = "FgndAnalyzerTask";

        /// <summary>
        /// Forwards the fixed ID, the caller's dependency names and the optional parameter string
        /// to the base. No state of its own is set up, since Execute keeps everything in locals.
        /// </summary>
        public FgndAnalyzerTask ( List<string> dependencies , string paramString = null ) :
            base ( ID , dependencies , paramString )
        {
        }

        /// <summary>
        /// Doubles every single quote so a file path can be spliced into a single-quoted SQLite
        /// string literal. For example, a'b.db becomes a''b.db, which SQLite reads back as a'b.db.
        /// </summary>
        private static string EscapeSqlLiteral ( string value )
        {
            // A null path stays null instead of throwing in Replace.
            return value == null ? null : value.Replace( "'" , "''" );
        }
        
        //******************************************************************
        public override void Execute ( AnalyzerTaskExecutionOptions options )
        //******************************************************************
        {
            // Statement text shared between the try block and the finally block.
            string sql;
            // Declared outside the try and set to null so the finally block can tell whether the
            // engine was ever created before closing it.
            Intel.DCA.Common.DBQueryEngine dbQEng = null;
            //this filters out session ids for which basic metadata not available

            try
            {
                // A fresh engine is made for each run. Every later statement, including those in
                // the finally block, goes through this one connection, so the attached schema and
                // the created tables stay visible to all steps.
                dbQEng = new Intel.DCA.Common.DBQueryEngine();
                // The analyzer's working database sits in the collector data folder. Every
                // unqualified table and view created below is written into it.
                string analyzerDB = Path.Combine(options.CollectorDataLocation, "foreground.atldb");
                // Must run before any RunQuery call, since the ATTACH and every table step need
                // the open connection.
                dbQEng.InitDBConnection( analyzerDB , options.Logger );
                //attach idc database
                sql = "ATTACH '" + EscapeSqlLiteral( options.IdcDatabaseFilename ) + "' AS IDC_DATABASE";
                // Attaches the collector's IDC database under the schema name IDC_DATABASE, which
                // later joins use as a prefix (IDC_DATABASE.inputs,
                // IDC_DATABASE.counters_ULL_TIME_DATA and so on). The path is escaped because it
                // is inserted as a quoted literal rather than bound as a parameter.
                dbQEng.RunQuery( sql );

                //foreground session ids
                string sql1 = "create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
                // Keeps a session only when its metadata has non-null values for all four
                // open/close keys (numrows = 4, given one row per key) and its UTC span is over
                // 180 seconds. The max(case ...) pattern turns key/value rows into one column per
                // key, because max skips the NULLs that non-matching keys produce. interval_sec is
                // a difference of Unix-epoch seconds: open at 10:00:00 and close at 10:05:00 gives
                // 300, so the session is kept; a close at 10:02:00 gives 120, and exactly 180 is
                // also dropped.
                string sql2 = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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
                // valid_session_ids filters nearly every later step, so it must exist first.
                // Because this is a plain CREATE TABLE, the table must not already exist in the
                // analyzer database.
                dbQEng.RunQuery( sql1 );
                // An unparsable timestamp still counts toward numrows, but datetime() turns it
                // into NULL. interval_sec is then NULL, the > 180 test is not true, and the
                // session is left out of everything built on this table.
                dbQEng.RunQuery( sql2 );

                // Unfiltered pivot of all sessions' open/close values, used only to find the
                // overall analysis window. Unlike valid_session_ids, it also holds short and
                // incomplete sessions.
                string sql3 = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";
                // Values are copied as stored, without datetime(), so the min, max and equality
                // tests in analysis_interval work on the raw metadata text. A session missing a
                // key gets NULL in that column.
                string sql4 = @"insert into tmp_all_session_ids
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

                // Must be filled before analysis_interval is read; the view itself only stores its
                // query.
                dbQEng.RunQuery( sql3 );
                dbQEng.RunQuery( sql4 );
                // The view spans from the earliest UTC open to the latest UTC close across all
                // sessions. It finds the local open time of the session that opened first, and the
                // local close time of the session that closed last, by joining back on those exact
                // values. distinct and limit 1 keep one row even when several sessions share the
                // earliest open or the latest close. If no row satisfies both joins, the view is
                // empty and every later cross join with it yields no rows.
                string sql5 = @"create view analysis_interval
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
                // Being a view, it is evaluated each time it is read, so tmp_all_session_ids must
                // stay in place for the report query and for the finally block.
                dbQEng.RunQuery( sql5 );
                //create table to store foregound desktop size pixels at timestamp
                string sql6 = @"create table tmp_fgnd_desktop_pixels
                                                        (
                                                        	session_id int,
                                                        	start_time	timestamp,
                                                        	valid int,
                                                        	desktop_size_pixels int
                                                        )";
                // Collects every desktop-surface pixel reading from the FGWND input library for
                // valid sessions, each marked valid = 1. These readings become the starts of the
                // pixel time ranges built below.
                string sql7 = @"insert into tmp_fgnd_desktop_pixels
                                                            select 
                                                            	a.SESSION_ID as SESSION_ID,
                                                            	c.measurement_time,
                                                            	1,
                                                            	c.value as desktop_size_pixels
                                                            from 
                                                            	IDC_DATABASE.input_libraries a
                                                            inner join	
                                                            	IDC_DATABASE.inputs b
                                                            on
                                                            	a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY
                                                            and
                                                            	a.SESSION_ID = b.SESSION_ID
                                                            inner join	
                                                            	IDC_DATABASE.counters_ULL_TIME_DATA c
                                                            on
                                                            	b.ID_INPUT = c.ID_INPUT
                                                            and
                                                            	b.SESSION_ID = c.SESSION_ID
                                                            inner join
                                                            	valid_session_ids d
                                                            on
                                                            	a.session_id = d.session_id
                                                            where 
                                                            	a.name = 'FGWND'
                                                            and
                                                            	b.input_description = 'OS:FOREGROUND::DESKTOP_SURFACE:PIXEL:'";

                // Adds one end marker (valid = 0, 0 pixels) at the local close time of each
                // session that has at least one reading. The join only limits this to sessions
                // with readings; it produces one copy per reading, and distinct collapses them to
                // one.
                string sql8 = @"insert into tmp_fgnd_desktop_pixels
                                                            select	distinct
                                                            	a.session_id,
                                                            	a.close_time_local,
                                                            	0,
                                                            	0
                                                            from	
                                                            	valid_session_ids a
                                                            inner join	
                                                            	tmp_fgnd_desktop_pixels b
                                                            on
                                                            	a.session_id = b.session_id";

                // Has the same columns as the temp table. A separate table is filled so that its
                // rowids follow start_time order.
                string sql9 = @"create table fgnd_desktop_pixels
                                                    (
                                                    	session_id int,
                                                    	start_time	timestamp,
                                                    	valid int,
                                                    	desktop_size_pixels int
                                                    )";

                // Inserting into an empty table with order by start_time gives rowids 1, 2, 3 … in
                // time order. The range step below depends on that to find each row's successor.
                string sql10 = @"insert into fgnd_desktop_pixels
                                                        select
                                                        	a.session_id,
                                                        	a.start_time,
                                                        	a.valid,
                                                        	a.desktop_size_pixels
                                                        from
                                                        	tmp_fgnd_desktop_pixels a
                                                        order by 
                                                        	start_time asc";
                // Create first, then the readings, then the end markers, which read the readings.
                dbQEng.RunQuery( sql6 );
                // Readings go in first so the end-marker insert can see which sessions have any.
                dbQEng.RunQuery( sql7 );
                dbQEng.RunQuery( sql8 );
                dbQEng.RunQuery( sql9 );
                // Runs after both inserts, so readings and end markers are interleaved by time in
                // the copy's rowid order.
                dbQEng.RunQuery( sql10 );

                // Each valid reading becomes a range running from its own start_time to the next
                // row's start_time.
                string sql11 = @"create table fgnd_desktop_pixels_pvt
                                                            (
                                                            	session_id int,
                                                            	start_time timestamp,
                                                            	end_time timestamp,
                                                            	desktop_size_pixels int
                                                            )";

                // Pairs row n with row n + 1 by rowid. Only rows with valid = 1 start a range, so
                // an end marker closes a session's last reading but never opens a range. Example:
                // readings at 10:00 and 10:20 plus a marker at 10:45 give the ranges 10:00–10:20
                // and 10:20–10:45. A final row with no successor opens nothing.
                string sql12 = @"insert into fgnd_desktop_pixels_pvt
                                                           select
                                                           	a.session_id,
                                                           	a.start_time,
                                                           	b.start_time,
                                                           	a.desktop_size_pixels
                                                           from
                                                           (
                                                           	select	
                                                           		rowid,
                                                           		session_id,
                                                           		start_time,
                                                           		valid,
                                                           		desktop_size_pixels
                                                           	from
                                                           		fgnd_desktop_pixels
                                                           	order by rowid asc
                                                           ) a
                                                           inner join	
                                                           (
                                                           	select	
                                                           		rowid,
                                                           		session_id,
                                                           		start_time,
                                                           		valid,
                                                           		desktop_size_pixels
                                                           	from
                                                           		fgnd_desktop_pixels
                                                           	order by rowid asc
                                                           ) b
                                                           on
                                                           	a.rowid + 1 = b.rowid
                                                           where 
                                                           	a.valid = 1";
                dbQEng.RunQuery( sql11 );
                // Needs fgnd_desktop_pixels completely written, because the join reads its rowids.
                dbQEng.RunQuery( sql12 );

                //create table to store valid frgnd data
                string sql13 = @"create table tmp_fgnd_base_summary
                                                    (
                                                    	session_id int,
                                                    	measurement_time datetime,
                                                    	PID int,
                                                    	process_name varchar(255),
                                                    	window_width_pixels int,
                                                    	window_height_pixels int,
                                                    	desktop_size_pixels int
                                                    )";

                // Builds one row per foreground sample. Subquery b gives the process name reported
                // per PID at each time, from the string counters. Subquery a gives the other FGWND
                // numeric counters (width and height, with desktop surface excluded) for the same
                // session, time and PID. Grouping on PID and time folds width and height into one
                // row. The left join adds the desktop size of the range containing the sample
                // time. Because between is inclusive, a time on a boundary matches two ranges and
                // max keeps the larger; a time outside every range gets NULL.
                string sql14 = @"insert into tmp_fgnd_base_summary
                                                        select
                                                        	a.SESSION_ID as SESSION_ID,
                                                        	a.measurement_time as measurement_time,
                                                        	a.PID as PID,
                                                        	max( case
                                                        		when b.input_description = 'OS:FOREGROUND::NAME::' then b.value
                                                        		else ''
                                                        	end ) as process_name,
                                                        	max( case
                                                        		when a.input_description = 'OS:FOREGROUND::WINDOW_WIDTH:PIXEL:' then a.value
                                                        		else 0
                                                        	end ) as window_width_pixels,
                                                        	max( case
                                                        		when a.input_description = 'OS:FOREGROUND::WINDOW_HEIGHT:PIXEL:' then a.value
                                                        		else 0
                                                        	end ) as window_height_pixels,
                                                        	max( c.desktop_size_pixels ) as desktop_surface_pixels
                                                        from
                                                        (
                                                        	select 
                                                        		a.SESSION_ID as SESSION_ID,
                                                        		d.measurement_time,
                                                        		b.input_description,
                                                        		b.input_name,
                                                        		d.private_data as PID,
                                                        		d.value
                                                        	from 
                                                        		IDC_DATABASE.input_libraries a
                                                        	inner join	
                                                        		IDC_DATABASE.inputs b
                                                        	on
                                                        		a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 	
                                                        	and	
                                                        		a.SESSION_ID = b.SESSION_ID
                                                        	inner join	
                                                        		IDC_DATABASE.counters_STRING_TIME_DATA d
                                                        	on
                                                        		b.ID_INPUT = d.ID_INPUT
                                                        	and
                                                        		b.SESSION_ID = d.SESSION_ID
                                                        	inner join	
                                                        		valid_session_ids e
                                                        	on
                                                        		a.SESSION_ID = e.SESSION_ID
                                                        	where
                                                        		b.input_description = 'OS:FOREGROUND::NAME::'
                                                        ) b
                                                        inner join
                                                        (
                                                        	select 
                                                        		a.SESSION_ID as SESSION_ID,
                                                        		c.measurement_time,
                                                        		b.input_description,
                                                        		b.input_name,
                                                        		c.private_data as PID,
                                                        		c.value
                                                        	from 
                                                        		IDC_DATABASE.input_libraries a
                                                        	inner join	
                                                        		IDC_DATABASE.inputs b
                                                        	on
                                                        		a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY
                                                        	and	
                                                        		a.SESSION_ID = b.SESSION_ID
                                                        	inner join	
                                                        		IDC_DATABASE.counters_ULL_TIME_DATA c
                                                        	on
                                                        		b.ID_INPUT = c.ID_INPUT
                                                        	and	
                                                        		b.SESSION_ID = c.SESSION_ID
                                                    	inner join
                                                    		valid_session_ids e
                                                    	on
                                                    		a.SESSION_ID = e.SESSION_ID
                                                        	where 
                                                        		a.name = 'FGWND' 
                                                        	and
                                                        		b.input_description != 'OS:FOREGROUND::DESKTOP_SURFACE:PIXEL:'
                                                        ) a
                                                        on 
                                                        	a.measurement_time = b.measurement_time
                                                        and
                                                        	a.PID = b.PID
                                                        and
                                                        	a.SESSION_ID = b.SESSION_ID
                                                        left join
                                                        	fgnd_desktop_pixels_pvt c
                                                        on 
                                                        	a.SESSION_ID = c.SESSION_ID
                                                        and
                                                        	a.measurement_time between c.start_time and c.end_time
                                                        group by
                                                        	a.PID,
                                                        	a.measurement_time";

                // Adds DUMMY_PROCESS samples straight from the string counters, with zero width,
                // height and desktop size. These rows need no window counters to appear.
                string sql15 = @"insert into tmp_fgnd_base_summary
                                                            select 
                                                            	a.SESSION_ID as SESSION_ID,
                                                            	d.measurement_time,
                                                            	d.private_data as PID,
                                                            	d.value as process_name,
                                                            	0 as window_width_pixels,
                                                            	0 as window_height_pixels,
                                                            	0 as desktop_size_pixels
                                                            from 
                                                            	IDC_DATABASE.input_libraries a
                                                            inner join	
                                                            	IDC_DATABASE.inputs b
                                                            on
                                                            	a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 	
                                                            and	
                                                            	a.SESSION_ID = b.SESSION_ID
                                                            inner join	
                                                            	IDC_DATABASE.counters_STRING_TIME_DATA d
                                                            on
                                                            	b.ID_INPUT = d.ID_INPUT
                                                            and
                                                            	b.SESSION_ID = d.SESSION_ID
                                                            inner join	
                                                            	valid_session_ids e
                                                            on
                                                            	a.SESSION_ID = e.SESSION_ID
                                                            where
                                                            	b.input_description = 'OS:FOREGROUND::NAME::'
                                                            and
                                                            	value = 'DUMMY_PROCESS';";

                // Adds a CLOSE_DUMMY_PROCESS row with PID 0 at each valid session's local close
                // time, but only for sessions that already have rows; distinct removes the copies
                // the join creates. Its PID of 0 keeps it out of the final report, while it still
                // marks where the session's last sample ends.
                string sql16 = @"insert into tmp_fgnd_base_summary
                                                            select distinct
                                                            	a.SESSION_ID as SESSION_ID,
                                                            	a.close_time_local as measurement_time,
                                                            	0 as PID,
                                                            	'CLOSE_DUMMY_PROCESS' as process_name,
                                                            	0 as window_width_pixels,
                                                            	0 as window_height_pixels,
                                                            	0 as desktop_size_pixels
                                                            from	
                                                            	valid_session_ids a
                                                            inner join
                                                            	tmp_fgnd_base_summary b
                                                            on
                                                            	a.SESSION_ID = b.SESSION_ID";

                // Adds SYSTEMPOWERSTAT counter samples, with the input description as process_name
                // and private_data as PID. They end the foreground sample before them, and they
                // appear in the report whenever that PID is not 0.
                string sql17 = @"insert into tmp_fgnd_base_summary
                                                           select 
                                                           	a.SESSION_ID as SESSION_ID,
                                                           	d.measurement_time,
                                                           	d.private_data as PID,
                                                           	b.input_description as process_name,
                                                           	0 as window_width_pixels,
                                                           	0 as window_height_pixels,
                                                           	0 as desktop_size_pixels
                                                           from 
                                                           	IDC_DATABASE.input_libraries a
                                                           inner join	
                                                           	IDC_DATABASE.inputs b
                                                           on
                                                           	a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 	
                                                           and	
                                                           	a.SESSION_ID = b.SESSION_ID
                                                           inner join	
                                                           	IDC_DATABASE.counters_ULL_TIME_DATA d
                                                           on
                                                           	b.ID_INPUT = d.ID_INPUT
                                                           and
                                                           	b.SESSION_ID = d.SESSION_ID
                                                           inner join	
                                                           	valid_session_ids e
                                                           on
                                                           	a.SESSION_ID = e.SESSION_ID
                                                           where
                                                           	a.name = 'SYSTEMPOWERSTAT'";
                // Adds USER_EVENT counter samples with PID 0, storing the counter value in
                // window_width_pixels. Because PID is 0 they never appear in the report, but they
                // still bound the time of the sample before them.
                string sql19 = @"insert into tmp_fgnd_base_summary
                                                            select 
                                                            	a.SESSION_ID,
                                                            	datetime(c.measurement_time) as meaaurement_time,
                                                            	0 as PID,
                                                            	b.input_description as process_name,
                                                            	c.value,
                                                            	0,
                                                            	0
                                                            from 
                                                            	IDC_DATABASE.input_libraries a
                                                            inner join	
                                                            	IDC_DATABASE.inputs b
                                                            on
                                                            	a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 	
                                                            and	
                                                            	a.SESSION_ID = b.SESSION_ID
                                                            inner join	
                                                            	IDC_DATABASE.counters_ll_time_data c
                                                            on
                                                            	b.id_input = c.id_input 
                                                            and
                                                            	a.session_id = c.session_id
                                                            inner join	
                                                            	valid_session_ids d
                                                            on
                                                            	a.SESSION_ID = d.SESSION_ID
                                                            where
                                                            	a.NAME = 'USER_EVENT'";

                // Final sample table, filled in one ordered copy so that rowid order equals
                // measurement_time order.
                string sql20 = @"create table fgnd_base_summary
                                                   (
                                                   	session_id int,
                                                   	measurement_time datetime,
                                                   	PID int,
                                                   	process_name varchar(255),
                                                   	window_width_pixels int,
                                                   	window_height_pixels int,
                                                   	desktop_size_pixels int
                                                   )";

                // Sorts samples of every kind together by time, so the report can treat adjacent
                // rowids as consecutive events.
                string sql21 = @"insert into fgnd_base_summary
                                                    select
                                                    	session_id,
                                                    	measurement_time,
                                                    	PID,
                                                    	process_name,
                                                    	window_width_pixels,
                                                    	window_height_pixels,
                                                    	desktop_size_pixels
                                                    from tmp_fgnd_base_summary a
                                                    order by a.measurement_time asc";
                // Order matters here. The close markers depend on rows from the foreground and
                // DUMMY_PROCESS inserts, and the ordered copy must come last to see every insert.
                // Power and user events are added after the close markers, so a session whose only
                // samples are power or user events gets no close marker.
                dbQEng.RunQuery( sql13 );
                // Main foreground samples; every later insert appends to this table.
                dbQEng.RunQuery( sql14 );
                dbQEng.RunQuery( sql15 );
                // Must follow the foreground and DUMMY_PROCESS inserts, because it only adds
                // markers for sessions already present.
                dbQEng.RunQuery( sql16 );
                dbQEng.RunQuery( sql17 );
                // User events go in last, with PID 0, before the copy.
                dbQEng.RunQuery( sql19 );
                dbQEng.RunQuery( sql20 );
                // Copies everything at once in time order. After this, the report query can rely
                // on rowid adjacency.
                dbQEng.RunQuery( sql21 );

                // Pairs each sample with the next rowid in the same session; a session's last row
                // has no partner and drops out. time_elapsed is the next time minus this one in
                // epoch seconds, so 10:00:00 followed by 10:00:30 gives 30. The *1.0 forces real
                // division: 960x540 on 1920x1080 gives 518400 / 2073600 = 0.25. SQLite yields NULL
                // when the desktop size is 0 or NULL. PID 0 rows are removed only after pairing,
                // so they still end earlier samples. The cross join puts the same four window
                // columns on every row.
                string query = @"select 
                                                            strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                                                            strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                                                            strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                                                            strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local,
                                                        	measurement_time,
                                                        	PID,
                                                        	process_name,
                                                        	time_elapsed,
                                                        	size_desktop_ratio
                                                        from
                                                        (
                                                        	select 
                                                        		a.process_name as process_name,
                                                        		a.PID as PID,
                                                        		datetime( a.measurement_time ) as measurement_time,
                                                        		d.interval_start_utc,
                                                        		d.interval_end_utc,
                                                        		d.interval_start_local,
                                                        		d.interval_end_local,
                                                        		strftime('%s', datetime(b.measurement_time)) - strftime( '%s', datetime(a.measurement_time) ) as time_elapsed,
                                                        		a.size_desktop_ratio as size_desktop_ratio
                                                        	from
                                                        	(
                                                        		select 
                                                        			rowid as row_num,
                                                        			session_id,
                                                        			measurement_time,
                                                        			PID,
                                                        			process_name,
                                                        			window_width_pixels,
                                                        			window_height_pixels,
                                                        			desktop_size_pixels,
                                                        			(window_width_pixels * window_height_pixels) *1.0 / desktop_size_pixels as size_desktop_ratio
                                                        			from 
                                                        				fgnd_base_summary
                                                        			order by 
                                                        				measurement_time asc
                                                        	) a
                                                        	inner join
                                                        	(
                                                        		select 
                                                        			rowid as row_num,
                                                        			session_id,
                                                        			measurement_time,
                                                        			PID,
                                                        			process_name,
                                                        			window_width_pixels,
                                                        			window_height_pixels,
                                                        			desktop_size_pixels,
                                                        			(window_width_pixels * window_height_pixels) *1.0 / desktop_size_pixels as size_desktop_ratio
                                                        		from 
                                                        			fgnd_base_summary
                                                        		order by 
                                                        			measurement_time asc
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
                                                        		a.PID != 0
                                                        ) a
                                                        order by 
                                                        	measurement_time asc";

                // Runs the report query and returns its rows as a DataTable, which is then passed
                // to the engine's table logger.
                DataTable dt = dbQEng.RetrieveTableData( query );
                // Output settings: the system GUID as prefix, the collector data folder as
                // directory, and v8FRGND as the file name prefix.
                Intel.DCA.Common.LogQueryResultsConfig cfg = new Intel.DCA.Common.LogQueryResultsConfig();
                cfg.Prefix = options.SystemGuid;
                cfg.DirectoryPath = options.CollectorDataLocation;
                cfg.FilenamePrefix = "v8FRGND";
                // Reached only when every step above succeeded; any earlier failure skips the
                // report entirely.
                dbQEng.logDataTableResults( cfg , dt );

            }
            catch (Exception e)
            {
                // Any failure in the chain ends up here. The full exception text is logged under
                // the v8FRGND tag and not rethrown, so the finally block still runs and Execute
                // returns normally.
                LogAtlMessage( SvcLogger.LogLevel.Info , SvcLogger.AtlErrorCodes.ERR_ANALYZER_GENERIC_ERROR , 
                    "Exception while running Fgnd analyzer task: " + e.ToString() , "v8FRGND" );
            }
            finally
            {
                // The validity list is built in its own try, so a failure here is logged
                // separately and cannot stop the connection from being closed.
                try
                {
                    // Plain CREATE TABLE, so the table must not exist yet. If the main block
                    // failed before valid_session_ids existed, the steps below fail and the inner
                    // catch logs the error.
                    string query = @"create table invalid_session_ids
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

                    // Lists the sessions in IDC_DATABASE.db_meta_data that are not in
                    // valid_session_ids, recomputing their timestamps and interval_sec with the
                    // same pivot the filter uses. Reasons are tested in order: a NULL interval
                    // (missing or unparsable UTC time), then a negative interval, then under 180
                    // seconds. The cross join adds the earliest valid open and latest valid close.
                    // With no valid sessions, that aggregate still returns one row of NULLs, so
                    // invalid sessions are still listed.
                    string query2 = @"insert into invalid_session_ids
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

                    dbQEng.RunQuery( query );
                    // Reflects valid_session_ids as far as the main block managed to fill it.
                    dbQEng.RunQuery( query2 );

                    // Combined list: the analysis window columns, each session's own timestamps, a
                    // valid/invalid label and a reason.
                    string query3 = @"create table all_session_ids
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

                    // Invalid sessions are labelled 'invalid' and keep their reason. The cross
                    // join repeats the single window row on each one, and adds nothing when
                    // analysis_interval is empty.
                    string query4 = @"insert into all_session_ids
                                                                select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                                open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                                ( 
                                                                invalid_session_ids
                                                                cross join 
                                                                analysis_interval
                                                                )";

                    // Valid sessions are labelled 'valid' with an empty reason, since
                    // valid_session_ids has no reason column.
                    string query5 = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid' as is_valid,'' from
                                                            ( 
                                                            valid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";
                    // Create first, then invalid rows, then valid rows. Both inserts need
                    // invalid_session_ids and analysis_interval to be in place.
                    dbQEng.RunQuery( query3 );
                    dbQEng.RunQuery( query4 );
                    dbQEng.RunQuery( query5 );

                    // Formats each timestamp column as YYYY-MM-DD HH:MM:SS; session_id,
                    // interval_sec, is_valid and reason pass through unchanged.
                    string query6 = @"select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc, strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc, 
                                                   strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local, strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local,
                                                   session_id,strftime('%Y-%m-%d %H:%M:%S',open_time_utc) as open_time_utc,strftime('%Y-%m-%d %H:%M:%S',close_time_utc) as close_time_utc,
                                                   strftime('%Y-%m-%d %H:%M:%S',open_time_local) as open_time_local,strftime('%Y-%m-%d %H:%M:%S',close_time_local) as close_time_local,
                                                   interval_sec,is_valid,reason from all_session_ids";

                    // Unlike the main report, this output puts the query text itself into the
                    // config for LogQueryResults, instead of passing a retrieved DataTable.
                    Intel.DCA.Common.LogQueryResultsConfig cfg3 = new Intel.DCA.Common.LogQueryResultsConfig();
                    cfg3.Query = query6;
                    cfg3.Prefix = options.SystemGuid;
                    cfg3.DirectoryPath = options.CollectorDataLocation;
                    // File name prefix that separates this list from the v8FRGND report. The same
                    // string tags the error message below.
                    cfg3.FilenamePrefix = "V8All_Session_Ids";
                    dbQEng.LogQueryResults( cfg3 );
                }
                catch (Exception e)
                {
                    // Logged at Info level with the generic analyzer error code and the full
                    // exception text, and not rethrown.
                    LogAtlMessage( SvcLogger.LogLevel.Info , SvcLogger.AtlErrorCodes.ERR_ANALYZER_GENERIC_ERROR , 
                        "Exception while running all session ids validation: " + e.ToString() , "V8All_Session_Ids" );
                }
                finally
                {
                    // dbQEng is null only if the engine was never constructed. Otherwise the
                    // connection is closed even after failures in either block.
                    if (dbQEng != null)
                    {
                        sql = "DETACH '" + EscapeSqlLiteral( options.IdcDatabaseFilename ) + "' AS IDC_DATABASE";
                        // Ends use of this engine's connection. In SQLite, an ATTACH lasts only as
                        // long as the connection it was made on.
                        dbQEng.CloseDBConnection();
                    }
                }
            }
        } //Execute()
    } //FgndAnalyzerTask
}
