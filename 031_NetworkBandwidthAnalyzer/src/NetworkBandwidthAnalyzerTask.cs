/*
 * Computes hourly network throughput statistics from a collector's network bandwidth database and
 * writes them out as a logged result table. Execute opens the database file, attaches the IDC
 * database, then builds helper objects in a fixed order. First comes a table of sessions with
 * complete timestamps lasting over three minutes, then a pivot of every session's timestamps, then
 * a one-row view of the overall analysis interval. A final aggregation query joins counter samples
 * to the first table and cross joins the view, so both must exist before it runs. Any exception is
 * logged rather than thrown, and the connection is always closed in the finally block.
 */
using System;
using Intel.DCA.Common;
using static Intel.DCA.Common.SvcLogger;
using AnalyzerTask;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
namespace NetworkBandwidthAnalyzer
{
    /// <summary>
    /// Analyzer task that turns raw network interface counter samples into per-hour minimum,
    /// maximum and average throughput rows for received and sent bytes.
    /// </summary>
    public class NetworkBandwidthAnalyzerTask : AnalyzerTaskBase
    {
       /// <summary>
       /// Identifier this task registers under; the constructor passes it to the base class.
       /// </summary>
       public const string ID = "NetworkBandwidthAnalyzerTask";

       /// <summary>
       /// Forwards the fixed ID, the dependency list and the optional parameter string unchanged to
       /// the base class.
       /// </summary>
       public NetworkBandwidthAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) { }

       /// <summary>
       /// Catches every exception and logs it without rethrowing, so a failed run produces an error
       /// log entry and no result file rather than an exception for the caller.
       /// </summary>
       public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can close it; it stays null if the
            // DBQueryEngine constructor itself throws.
            DBQueryEngine db = null;

            try
            {
                db = new DBQueryEngine();
                
                // Setup database connection
                var psdbFilename = Path.Combine(options.CollectorDataLocation, "networkbandwidth.atldb");
                // The database file name is fixed, so it is always read from the collector data
                // directory given in the options.
                db.InitDBConnection(psdbFilename, options.Logger);
                // Single quotes are doubled to escape them inside the SQL string literal, so a
                // path a'b is attached as 'a''b'; a null filename is replaced by the empty string
                // before escaping.
                var sql = "ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
                db.RunQuery(sql);

                // remove invalid sessions

                var createOpenCloseTimeTable = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";

                // Subquery a counts the non-null rows among the four timestamp keys for each
                // session, and b pivots those keys into columns. Only sessions where numrows is 4
                // and the UTC duration in epoch seconds exceeds 180 are kept. For example, open
                // 10:00:00 and close 10:03:00 gives 180 and is dropped, while a close at 10:03:01
                // gives 181 and is kept.
                var insertOpenCloseTime = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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
                // The table must be created before the insert that fills it.
                db.RunQuery(createOpenCloseTimeTable);
                db.RunQuery(insertOpenCloseTime);

                //## get interval for analysis

                var createInputMetaDataTable = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";

                // Unlike valid_session_ids, this pivot keeps every session and stores the raw text
                // values without datetime(), so sessions missing a key get NULL columns.
                var insertInputMetaData = @"insert into tmp_all_session_ids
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
                db.RunQuery(createInputMetaDataTable);
                db.RunQuery(insertInputMetaData);

                // The view takes the earliest UTC open and latest UTC close across all sessions,
                // then joins back to find the local open time of the session that opened first and
                // the local close time of the session that closed last. Distinct with limit 1
                // leaves at most one row. If no session matches both joins, the view is empty.
                var createAnalysisInterval = @"create view analysis_interval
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
                // Being a view, it is evaluated each time it is queried, here once, by the cross
                // join in the result query.
                db.RunQuery(createAnalysisInterval);

                // ## network bandwidth results
                var viewQuery = @"select 
                                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_start_utc) as interval_start_utc,
                                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_utc) as interval_end_utc,
                                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_start_local) as interval_start_local,
                                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_local) as interval_end_local,
                                                    	interval_hr as dt_hr,
                                                    	count( * ) as nr_samples, 
                                                    	input_description as inputs, 
                                                    	cast(max( value ) as int) as max_network_throughput,
                                                    	cast(min( value ) as int) as min_network_throughput,
                                                    	cast(avg( value ) as int) as avg_network_throughput 
                                                    from 
                                                    ( 
                                                    	select 
                                                    		max(a.SESSION_ID), 
                                                    		c.measurement_time, 
                                                    		datetime((strftime('%s', measurement_time) / 3600) * 3600, 'unixepoch') interval_hr,
                                                    		CASE
															WHEN b.input_description like 'OS:NETWORK INTERFACE::BYTES RECEIVED/SEC::%' THEN 'OS:NETWORK INTERFACE::BYTES RECEIVED/SEC::'
															WHEN b.input_description like 'OS:NETWORK INTERFACE::BYTES SENT/SEC::%' THEN 'OS:NETWORK INTERFACE::BYTES SENT/SEC::'
															ELSE NULL
															END as input_description, 
                                                    		sum(distinct(c.value) ) as value
                                                    	from  
                                                    		input_libraries a 
                                                    	inner join       
                                                    		inputs b 
                                                    	on 
                                                    		a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 
                                                    	and     
                                                    		a.SESSION_ID = b.SESSION_ID 
                                                    	inner join        
                                                    		counters_double_time_data c 
                                                    	on 
                                                    		b.id_input = c.id_input 
                                                    	and 
                                                    		a.session_id = c.session_id 
                                                    	inner join
                                                    		valid_session_ids d
                                                    	on
                                                    		a.session_id = d.session_id
                                                    	where 
                                                    		a.NAME = 'OSIL' 
                                                    	and      
                                                    		b.input_description like ('OS:NETWORK INTERFACE%') 
                                                        and 
                                                            b.input_description not like ('OS:NETWORK INTERFACE::BYTES TOTAL/SEC::%')
														group by 
                                                    	CASE
															WHEN b.input_description like 'OS:NETWORK INTERFACE::BYTES RECEIVED/SEC::%' THEN 'OS:NETWORK INTERFACE::BYTES RECEIVED/SEC::'
															WHEN b.input_description like 'OS:NETWORK INTERFACE::BYTES SENT/SEC::%' THEN 'OS:NETWORK INTERFACE::BYTES SENT/SEC::'
															ELSE NULL
														END, c.measurement_time, datetime((strftime('%s', measurement_time) / 3600) * 3600, 'unixepoch')
                                                    ) d 
                                                    cross join	
                                                    	analysis_interval f
                                                    group by 
                                                    	input_description,
                                                    	interval_hr";
                //Return data set
                var v8NetworkConsumption = new DataTable();
                // The inner query keeps OSIL library inputs whose description starts with
                // OS:NETWORK INTERFACE, excludes BYTES TOTAL/SEC, and keeps valid sessions only.
                // It collapses per-interface received and sent descriptions into two prefixes, and
                // other network interface inputs fall into a NULL group. Per measurement time it
                // sums distinct values, so two interfaces reporting an identical value at one
                // timestamp are counted once. Hour buckets come from integer division of epoch
                // seconds by 3600, so 14:37:12 becomes 14:00:00. The outer query gives count, max,
                // min and avg per description and hour, cast to int. An empty analysis_interval
                // view makes the cross join return no rows.
                v8NetworkConsumption = db.RetrieveTableData(viewQuery);

                // The new column is appended at the end of the table and is filled row by row from
                // the inputs column.
                v8NetworkConsumption.Columns.Add("input_description");
                foreach (DataRow row in v8NetworkConsumption.Rows)
                {
                    // Text that already ends with a colon is copied as is, which covers both
                    // prefixes the query produces. Otherwise everything after the last colon is
                    // cut, so A::B::eth0 becomes A::B::.
                    if (!row["inputs"].ToString().EndsWith(":"))
                    {
                        // A NULL inputs value converts to an empty string. LastIndexOf then
                        // returns -1, and -1 + 1 = 0, so Remove(0) yields an empty description
                        // instead of throwing.
                        row["input_description"] = row["inputs"].ToString().Remove(row["inputs"].ToString().LastIndexOf(':') + 1);
                    }
                    else
                    {
                        row["input_description"] = row["inputs"];
                    }
                }
                // Dropping the original column leaves input_description as the last column of the
                // logged table.
                v8NetworkConsumption.Columns.Remove("inputs");

                //Log data analysis results
                var results = new LogQueryResultsConfig();
                // Output files are prefixed with the system GUID and written to the same collector
                // data directory the database was read from.
                results.Prefix = options.SystemGuid;
                results.DirectoryPath = options.CollectorDataLocation;
                results.FilenamePrefix = "V8Network_Consumption";
                // Writes the result table using the prefix, directory and filename prefix set
                // above.
                db.logDataTableResults(results, v8NetworkConsumption);
            }
            catch (Exception ex)
            {
                // Logs the full exception text, including the stack trace, under the same
                // V8Network_Consumption name used for the result files.
                LogAtlMessage(LogLevel.ATLERROR, AtlErrorCodes.TASK_ERROR, "Exception while running network bandwidth analyzer task: " + ex.ToString(), "V8Network_Consumption");
            }
            finally
            {
                /* Close database connection */
                if (db != null)
                {
                    // Runs after success or failure; the null check covers a failure in the
                    // DBQueryEngine constructor, where no connection object exists.
                    db.CloseDBConnection();
                }
            }

        }//end of Execute
    }//end of class
}//end of namespace
