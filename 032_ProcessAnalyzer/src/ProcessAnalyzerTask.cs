/*
 * Builds a per-process resource-usage report from collected counter data and writes it out through
 * the query engine. Execute opens Process.atldb in the collector data folder, attaches the IDC
 * database, and fills two session tables and an interval view from db_meta_data. It then runs one
 * large aggregate query that joins string, integer and double process counters to those sessions,
 * yielding one row per session, process name and version. Each row is given the executable's file
 * description and company name, the file path column is dropped, and the table is logged with the
 * V8PLIST prefix. Any exception is logged rather than rethrown, and the connection is closed in
 * the finally block.
 */
using AnalyzerTask;
using Intel.DCA.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace ProcessAnalyzer
{
    public class ProcessAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Identifier handed to the base constructor; the same V8PLIST tag, not this ID, names the
        /// output and the error log entry.
        /// </summary>
        public const string ID = "ProcessAnalyzerTask";

        /**
        * Constructor
        * @param dependencies List of task id's this task depends on
        */
        public ProcessAnalyzerTask(List<String> dependencies, String paramString = null) : base(ID, dependencies, paramString) { }

        /**
         * Execute the Analyzer Task
         * @param options The args we need to configure the logic
         */
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can reach it; it stays null if the
            // DBQueryEngine constructor throws, and the null check below then skips the close.
            DBQueryEngine queryEngine = null;
            try
            {
                queryEngine = new DBQueryEngine();
                // Process.atldb is read from the same folder the report is later written to
                // (config.DirectoryPath below).
                String processDbFile = Path.Combine(options.CollectorDataLocation, "Process.atldb");
                // The connection must be open before any RunQuery call; every table, view and
                // attach below lives on this one connection.
                queryEngine.InitDBConnection(processDbFile, options.Logger);

                //Attach IDC Database
                String AtachIDC = "ATTACH '" + (options.IdcDatabaseFilename ?? "").Replace("'", "''") + "' AS IDC_DATABASE";
                // Single quotes in the path are doubled so the SQL string literal stays intact
                // (a'b becomes 'a''b'), and a null filename becomes an empty literal. The alias
                // IDC_DATABASE is the schema name the large query below reads input_libraries,
                // inputs and counters_* tables from.
                queryEngine.RunQuery(AtachIDC);

                // interval_sec holds each session's UTC duration in whole seconds, computed in the
                // insert below.
                string CreatetableSessionID = "create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
                // Subquery a counts, per session, the rows whose key is one of the four open/close
                // times with a non-null value; subquery b pivots those rows into one row per
                // session, using max over CASE to pick the single matching value for each key.
                // Only sessions with exactly four such rows and a UTC span above 180 seconds are
                // kept. Example: open 10:00:00 and close 10:02:30 gives 150 and is dropped; close
                // 10:03:01 gives 181 and is kept.
                string GetTablesessionID = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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
                // The table must exist before the insert that fills it, so these two calls stay in
                // this order.
                queryEngine.RunQuery(CreatetableSessionID);
                queryEngine.RunQuery(GetTablesessionID);

                // Unlike valid_session_ids, this table takes every session in db_meta_data, with
                // no duration or completeness filter; it only feeds the analysis_interval view.
                string AllSessionIDs = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";
                // Values are copied as stored, without datetime(), so min and max in the view
                // compare them as text. A session with no row for a key gets NULL in that column,
                // because the CASE yields NULL for every other key and max ignores NULLs.
                string LoadAllSessionIDs = @"insert into tmp_all_session_ids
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
                queryEngine.RunQuery(AllSessionIDs);
                queryEngine.RunQuery(LoadAllSessionIDs);

                // Subquery a finds the earliest UTC open and latest UTC close over all sessions.
                // The two joins back to tmp_all_session_ids recover the local open time of the
                // session that opened first and the local close time of the session that closed
                // last. Example: session 1 open 08:00 close 09:00 and session 2 open 08:30 close
                // 10:00 give start 08:00 with session 1's local open and end 10:00 with session
                // 2's local close. limit 1 keeps a single row when several sessions share those
                // times.
                string createview = @"create view analysis_interval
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

                // Being a view, it is evaluated when the report query runs. If it yields no row,
                // the cross join below produces no rows and the report is empty.
                queryEngine.RunQuery(createview);

                // This empty table is replaced by the one RetrieveTableData returns.
                DataTable result = new DataTable();
                // The innermost subquery b takes the string counters (file name, executable name,
                // version) as its base rows, keyed by session, normalised measurement time and
                // private_data. Integer counters (a) and double counters (d) from the PROCESS
                // library are left-joined on those same three keys, so a process with no numeric
                // sample still appears, and each numeric CASE then falls back to 0. The inner
                // GROUP BY collapses one sample into one row. The outer GROUP BY then merges
                // samples per session, process name and version: it sums counters, averages
                // working set, takes peak memory as a max, and counts distinct private_data as
                // runs. Example: two private_data values with cpu_user_sec 1.5 and 2.0 give
                // num_runs 2 and cpu_user_sec 3.5. The four interval columns are constant because
                // the view returns at most one row.
                string RetrieveTempView = @"select 
                             strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                             strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                             strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                             strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local,
                             proc_name, 
                        	 version, 
                             max(filename) as file_name, 
                             min(ts) as first_start_time,
                             count(distinct private_data) as num_runs,
                             sum(total_run) as total_run,sum(cpu_user_sec) as cpu_user_sec,
                             sum(cpu_kernel_sec) as cpu_kernel_sec,
                             sum(io_read) as io_read,
                             sum(io_write) as io_write,
                             sum(io_other) as io_other,
                             sum(page_fault) as page_fault,
                             sum(hard_page_fault) as hard_page_fault,
                             sum(disk_read_iobytes) as disk_read_iobytes,
                             sum(disk_write_iobytes) as disk_write_iobytes,
                             sum(tcpip_sendbytes) as tcpip_sendbytes,
                             sum(tcpip_receivebytes) as tcpip_receivebytes,
                             sum(udpip_sendbytes) as udpip_sendbytes,
                             sum(udpip_receivebytes) as udpip_receivebytes,
                             avg(avg_memory) as avg_memory,
                             max(peak_memory) as peak_memory 
                        from 
                        (
                             select 
                                  b.session_id,
                                  b.measurement_time as ts,
                                  b.private_data,
                        		  e.interval_start_utc, 
                        		  e.interval_end_utc,
                        		  e.interval_start_local,
                        		  e.interval_end_local,
                                  max( case when b.input_description = 'OS::PROCESS:FILENAME::' then b.value else '' end ) as filename,
                                  max( case when b.input_description = 'OS::PROCESS:EXECNAME::' then b.value else '' end ) as proc_name,
                                  max( case when b.input_description = 'OS::PROCESS:VERSION::' then b.value else '' end ) as version,
                                  max( case when a.input_description = 'OS::PROCESS:START_TIME::' then a.value else 0 end ) as start_time,
                                  max( case when a.input_description = 'OS::PROCESS:RUNNING_TIME:MS:' then a.value else 0 end ) as total_run,
                                  max( case when d.input_description = 'OS::PROCESS:USER:SECS:' then d.value else 0 end ) as cpu_user_sec,
                                  max( case when d.input_description = 'OS::PROCESS:KERNEL:SECS:' then d.value else 0 end ) as cpu_kernel_sec,
                                  max( case when a.input_description = 'OS::PROCESS:IOREAD:BYTES:' then a.value else  0 end ) as io_read,
                                  max( case when a.input_description = 'OS::PROCESS:IOWRITE:BYTES:' then a.value else 0 end ) as io_write,
                                  max( case when a.input_description = 'OS::PROCESS:IOOTHER:BYTES:' then a.value else 0 end ) as io_other,
                                  max( case when a.input_description = 'OS::PROCESS:PAGEFAULTS::' then a.value else 0 end ) as page_fault,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:HARD_PAGEFAULTS::' then a.value else 0 end ) as hard_page_fault, 
                                  max( case when a.input_description = 'OS:ETW:PROCESS:DISKIO_READ:BYTES:' then a.value else 0 end ) as disk_read_iobytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:DISKIO_WRITE:BYTES:' then a.value else 0 end ) as disk_write_iobytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:TCPIP_SEND:BYTES:' then a.value else 0 end ) as tcpip_sendbytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:TCPIP_RECEIVE:BYTES:' then a.value else 0 end ) as tcpip_receivebytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:UDP_SEND:BYTES:' then a.value else 0 end ) as udpip_sendbytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:UDP_RECEIVE:BYTES:' then a.value else 0 end ) as udpip_receivebytes,
                                  max( case when a.input_description = 'OS::PROCESS:WORKSET_SIZE:KBYTES:' then a.value else 0 end ) as avg_memory,
                                  max( case when a.input_description = 'OS::PROCESS:PEAK_WORKSET_SIZE:KBYTES:' then a.value else 0 end ) as peak_memory 
                             from
                             (
                                  select 
                                       a.SESSION_ID,
                                       datetime(c.measurement_time) as measurement_time,
                                       c.private_data as private_data,
                                       b.input_description,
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
                                       IDC_DATABASE.counters_STRING_TIME_DATA c 
                                  on 
                                       b.ID_INPUT = c.ID_INPUT 
                                  and            
                                       b.SESSION_ID = c.SESSION_ID 
                                  where 
                                       b.input_description in ('OS::PROCESS:FILENAME::','OS::PROCESS:EXECNAME::','OS::PROCESS:VERSION::') 
                             ) b 
                             left join 
                             (
                                  select 
                                       a.SESSION_ID,
                                       datetime(c.measurement_time) as measurement_time,
                                       c.private_data as private_data,
                                       b.input_description,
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
                                  where 
                                       a.name = 'PROCESS'
                             ) a 
                             on 
                                  a.measurement_time = b.measurement_time 
                             and 
                                  a.private_data = b.private_data 
                             and 
                                  a.session_id = b.session_id
                             left join 
                             (
                                  select 
                                       a.SESSION_ID,
                                       datetime(c.measurement_time) as measurement_time,
                                       c.private_data as private_data,
                                       b.input_description,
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
                                       IDC_DATABASE.counters_DOUBLE_TIME_DATA c 
                                  on 
                                       b.ID_INPUT = c.ID_INPUT 
                                  and           
                                       b.SESSION_ID = c.SESSION_ID 
                                  where 
                                       a.name = 'PROCESS'
                             ) d 
                             on 
                                  b.measurement_time = d.measurement_time 
                             and 
                                  b.private_data = d.private_data 
                             and 
                                  b.session_id = d.session_id
                        	 inner join
                        		valid_session_ids f
                        	 on
                        		b.session_id = f.session_id
                             cross join
                                analysis_interval e
                             group by  
                                  b.measurement_time,
                                  b.private_data,
                                  b.session_id,
                                  e.interval_start_utc,
                                  e.interval_end_utc,
                                  e.interval_start_local,
                                  e.interval_end_local
                        ) 
                        group by 
                             session_id,
                             proc_name,
                             version";

                string rowHeader = null;
                // This prefix is four characters long, which is why Substring(4) below removes
                // exactly it. For example, \??\C:\app.exe becomes C:\app.exe.
                string DevicePrefix = @"\??\";
                // rowHeader receives a value here but is never read in this method.
                queryEngine.GetV8RowHeader(options.SystemGuid, out rowHeader, '\u0001');
                // Column names in the returned table are the SQL aliases, so file_name below must
                // match the alias in the outer select.
                result = queryEngine.RetrieveTableData(RetrieveTempView);
                // The two columns are added after the query, so every row starts with DBNull in
                // both until the loop fills them.
                result.Columns.Add("FileDescription");
                result.Columns.Add("CompanyName");
                foreach (DataRow item in result.Rows)
                {
                    // A NULL file name converts to an empty string here and so takes the NA branch
                    // below.
                    string filePath = item["file_name"].ToString();
                    if (filePath.StartsWith(DevicePrefix)) filePath = filePath.Substring(4);
                    // Trimming comes after the prefix check, so a path with leading spaces before
                    // the prefix keeps its prefix.
                    filePath = filePath.Trim();
                    // Only a non-empty path is looked up. A blank one gets the literal NA, which
                    // sets it apart from a lookup that failed.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // The path is resolved on the machine running this task. If the file is
                        // missing there or cannot be read, the exception is swallowed and both
                        // columns stay DBNull for that row, while the loop goes on to the next
                        // row.
                        try
                        {
                            // GetVersionInfo reads the version resource of the file at that path.
                            // FileDescription and CompanyName come from that resource.
                            FileVersionInfo itemInfo = FileVersionInfo.GetVersionInfo(filePath);
                            item["FileDescription"] = itemInfo.FileDescription;
                            item["CompanyName"] = itemInfo.CompanyName;
                        }
                        catch (Exception)
                        { }
                    }
                    else
                    {
                        item["FileDescription"] = "NA";
                        item["CompanyName"] = "NA";
                    }
                }
                // The full path is needed only for the lookup above, so it is removed before
                // logging and the output carries description and company instead.
                result.Columns.Remove("file_name");

                // These settings tell logDataTableResults where and under what names to write. The
                // directory is the collector data folder, and SystemGuid is the prefix.
                LogQueryResultsConfig config = new LogQueryResultsConfig();
                config.Prefix = options.SystemGuid;
                config.DirectoryPath = options.CollectorDataLocation;
                // V8PLIST is the same tag used in the error log call below.
                config.FilenamePrefix = "V8PLIST";
                queryEngine.logDataTableResults(config, result);
            }

            catch (Exception e)
            {
                // One catch covers every step from opening the database to writing results, so any
                // failure ends the task after a single ERROR entry with code
                // INVALID_PARAMETER_DATA. Nothing is rethrown, so Execute returns normally to its
                // caller.
                this.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.INVALID_PARAMETER_DATA, "Exception while running Process analyzer task: " + e.ToString(), "V8PLIST");
            }
            finally
            {
                if (queryEngine != null)
                {
                    // Runs on both success and failure, so the connection opened by
                    // InitDBConnection is released even when a query throws.
                    queryEngine.CloseDBConnection();
                }

            }
        }
    }
}
