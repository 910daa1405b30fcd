using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyzerTask;
using Intel.DCA.Common;
using static Intel.DCA.Common.SvcLogger;
using System.Data;

namespace OSSystemAnalyzerTask
{
    //OS System analyzer task class used to aggregate OS System data. Extends the AnalyzerTaskBase class.
    public class OSSystemAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "OSSystemAnalyzerTask";

        public OSSystemAnalyzerTask(List<string> dependencies, string paramString=null)
                        : base(ID, dependencies, paramString)
        {

        }

        //Analyzer Metric Run method.
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine dbEngine = null;
            // This is the field delimiter inside every stored query value. Each piece between
            // delimiters becomes one output row.
            char NonPrintableAsciiControlChar = '\x0001';
            try
            {
                dbEngine = new DBQueryEngine();
                string dbpath = Path.Combine(options.CollectorDataLocation, @"OSSystem.atldb");
                dbEngine.InitDBConnection(dbpath, options.Logger);
                // Single quotes in the IDC database path are doubled so the path stays one SQL
                // string literal. A null filename becomes an empty string rather than breaking the
                // concatenation.
                string attachIdc = "ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
                dbEngine.RunQuery(attachIdc);
                
                string vseqry = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
                // A session counts as valid only when all four open/close keys have non-null
                // values (numrows = 4) and its UTC span is more than 180 seconds. For example,
                // opening at 10:00:00 and closing at 10:03:00 gives 180 and is excluded, while
                // closing at 10:03:01 gives 181 and is kept. strftime('%s') turns each time into
                // epoch seconds, so the subtraction is in seconds.
                string valid_exp_idqry = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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
                // The table has to exist before the insert that fills it, and both must run before
                // the result queries join on valid_session_ids.
                dbEngine.RunQuery(vseqry);
                dbEngine.RunQuery(valid_exp_idqry);

                string collection_times = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";
                // This holds every session, not just the valid ones. Each max(case ...) picks the
                // single non-null value of its key out of the key/value rows, turning them into
                // one row per session. Values are copied as stored, without datetime()
                // normalisation.
                string populate_collection_times = @"insert into tmp_all_session_ids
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
                // The analysis_interval view reads this table, so it must be created and filled
                // before the view is created.
                dbEngine.RunQuery(collection_times);
                dbEngine.RunQuery(populate_collection_times);
				
				// The interval runs from the earliest UTC open to the latest UTC close over all
				// sessions, including ones rejected as too short or incomplete. The joins back to
				// tmp_all_session_ids fetch the local times of the sessions that own those two UTC
				// instants. limit 1 keeps a single row when several sessions share the same
				// earliest open or latest close. If no session matches both joins, the view is
				// empty.
				string create_analysis_interval = @"create view analysis_interval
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
				dbEngine.RunQuery(create_analysis_interval);
				
                //Build a datatable using query results so it can be iterated through.
                DataTable datatable = new DataTable();
                // The cross join stamps the one interval row onto every value. An empty
                // analysis_interval therefore yields no rows at all. SQLite matches identifiers
                // case-insensitively, so valid_Session_ids resolves to valid_session_ids. Only the
                // disk, chipset and motherboard queries are selected here.
                string queryText = @"select distinct strftime('%Y-%m-%d %H:%M:%S',e.interval_start_utc) as interval_start_utc,
                                                                strftime('%Y-%m-%d %H:%M:%S',e.interval_end_utc) as interval_end_utc,
                                                                strftime('%Y-%m-%d %H:%M:%S',e.interval_start_local) as interval_start_local,
                                                                strftime('%Y-%m-%d %H:%M:%S',e.interval_end_local) as interval_end_local,
                                            b.input_description, c.value 
                                         from 
                                            IDC_DATABASE.input_libraries a 
                                         inner join 
                                            IDC_DATABASE.inputs b 
                                         on 
                                            a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 
                                         and 
                                            a.session_id=b.session_id 
                                         inner join 
                                            IDC_DATABASE.counters_STRING_TIME_DATA c 
                                         on 
                                            b.ID_INPUT = c.ID_INPUT 
                                         and 
                                            b.session_id = c.session_id
                                         inner join
                                            valid_Session_ids d
                                         on
                                            d.session_id=b.session_id
                                         cross join
                                            analysis_interval e  
                                         where b.input_description in ('OS:QUERY::DISKS::','OS:QUERY::CHIPSET::','OS:QUERY::MOTHERBOARD::')";
                //OS Generic SUMMARY table
                string queryText1 = @"select distinct strftime('%Y-%m-%d %H:%M:%S',e.interval_start_utc) as interval_start_utc,
                                                                strftime('%Y-%m-%d %H:%M:%S',e.interval_end_utc) as interval_end_utc,
                                                                strftime('%Y-%m-%d %H:%M:%S',e.interval_start_local) as interval_start_local,
                                                                strftime('%Y-%m-%d %H:%M:%S',e.interval_end_local) as interval_end_local,
                                               b.input_description, c.value 
                                               from IDC_DATABASE.input_libraries a inner join IDC_DATABASE.inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.session_id=b.session_id inner join 
                                               IDC_DATABASE.counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.session_id = c.session_id 
                                               inner join
                                               valid_session_ids d
                                               on
                                               d.session_id=b.session_id
                                               cross join
                                                analysis_interval e
                                               where b.input_description not in ('OS:QUERY::DISKS::','OS:QUERY::CHIPSET::','OS:QUERY::MOTHERBOARD::') and 
                                               (b.input_description like 'OS:REGISTRY%' or b.input_description like 'OS:QUERY%' or b.input_description like 'OS:EXEC%')";

                // This block has its own try, so a failure while building the hardware table is
                // logged and the generic table below is still attempted.
                try
                {
                    //Get data from queryText and place in datatable. This is the only table that needs to be built this way because it 
                    //builds a parent child relationship between the raw input and the resulting value.
                    datatable = dbEngine.RetrieveTableData(queryText);
                    // Both output tables share this seven-column layout. attr1 groups the rows and
                    // attr2 names the field within a group.
                    DataTable data = new DataTable();
                    data.Columns.Add("interval_start_utc");
                    data.Columns.Add("interval_end_utc");
                    data.Columns.Add("interval_start_local");
                    data.Columns.Add("interval_end_local");
                    data.Columns.Add("attr1");
                    data.Columns.Add("attr2");
                    data.Columns.Add("value");
                    foreach (DataRow dr in datatable.Rows)
                    {
                        //if this is the motherboard data
                        if (dr.ItemArray[4].ToString() == "OS:QUERY::MOTHERBOARD::")
                        {
                            //we split the fields by the non-printable ascii character (1) as this is
                            //the particular delimiter we need to create this table since data in between
                            //the delimited fields is nested.
                            string[] fields = dr.ItemArray[5].ToString().Split(NonPrintableAsciiControlChar);
                            // An empty value still splits into one empty string, so it produces
                            // one row with an empty value.
                            for (int i = 0; i < fields.Length; i++)
                            {
                                var dataRow = data.NewRow();
                                dataRow["interval_start_utc"] = dr["interval_start_utc"];
                                dataRow["interval_end_utc"] = dr["interval_end_utc"];
                                dataRow["interval_start_local"] = dr["interval_start_local"];
                                dataRow["interval_end_local"] = dr["interval_end_local"];
                                dataRow["attr1"] = "MOTHERBOARD";

                                //if we have a field name we take the first 0th-index entry as it will be
                                //field name and the remaining value. Otherwise attr2 is left empty.
                                if (fields[i].Split('=').Length > 1)
                                {
                                    dataRow["attr2"] = fields[i].Split('=')[0];
                                    dataRow["value"] = fields[i].Split('=')[1];
                                }
                                else
                                    //if we don't have a field name, set the value to just the single result
                                    dataRow["value"] = fields[i];

                                data.Rows.Add(dataRow);
                            }
                        }
                        //if this is the disk data, which is a bit more complex, we need to perform some operations too.
                        else if (dr.ItemArray[4].ToString() == "OS:QUERY::DISKS::")
                        {
                            string[] fields = dr.ItemArray[5].ToString().Split(NonPrintableAsciiControlChar);
                            // The counter restarts for each source row. Fields that appear before
                            // the first "Caption" are numbered DISK0.
                            uint counter = 0;
                            string prefix = "DISK";
                            // Each "Caption" field starts a new disk. For
                            // "Caption=C:<delim>Size=10<delim>Caption=D:", the rows get attr1
                            // DISK1, DISK1 and DISK2.
                            for (int i = 0; i < fields.Length; i++)
                            {
                                //if attribute 2 is the DISK name, bump our counter
                                if (fields[i].Split('=')[0] == "Caption")
                                    counter++;
                                //set our attribute 1 as the disk counter added to the DISK prefix
                                var dataRow = data.NewRow();
                                dataRow["interval_start_utc"] = dr["interval_start_utc"];
                                dataRow["interval_end_utc"] = dr["interval_end_utc"];
                                dataRow["interval_start_local"] = dr["interval_start_local"];
                                dataRow["interval_end_local"] = dr["interval_end_local"];
                                dataRow["attr1"] = prefix + counter;
                                //if fields[i] isn't just a value in and of itself populate attr2 as the item before the "=" character
                                //and value as the item after the "=" character.
                                if (fields[i].Split('=').Length > 1)
                                {
                                    dataRow["attr2"] = fields[i].Split('=')[0];
                                    dataRow["value"] = fields[i].Split('=')[1];
                                }
                                //else it is just a single result that needs to be placed in value.
                                else
                                    dataRow["value"] = fields[i];

                                data.Rows.Add(dataRow);
                            }
                        }
                        //if this is the chipset data
                        else
                        {

                            string[] fields = dr.ItemArray[5].ToString().Split(NonPrintableAsciiControlChar);
                            // Numbering works the same way as for disks: CHIPSET0 is used before
                            // the first "Caption", and each "Caption" advances the counter.
                            uint counter = 0;
                            string prefix = "CHIPSET";
                            for (int i = 0; i < fields.Length; i++)
                            {
                                //if our attribute 2 is chipset name, bump our counter
                                if (fields[i].Split('=')[0] == "Caption")
                                    counter++;
                                var dataRow = data.NewRow();
                                //set our attribute 1 as the chipset counter added to the CHIPSET prefix.
                                dataRow["interval_start_utc"] = dr["interval_start_utc"];
                                dataRow["interval_end_utc"] = dr["interval_end_utc"];
                                dataRow["interval_start_local"] = dr["interval_start_local"];
                                dataRow["interval_end_local"] = dr["interval_end_local"];
                                dataRow["attr1"] = prefix + counter;
                                //if fields[i] isn't just a value in and of itself populate attr2 as the item before the "=" character
                                //and value as the item after the "=" character.
                                if (fields[i].Split('=').Length > 1)
                                {
                                    //if the current field is chipset, put the current counter number at the end of the full string as
                                    //not to conflict the display name.
                                    if (fields[i].Split('=')[0] == "Caption")
                                        dataRow["attr2"] = fields[i].Split('=')[0] + counter;
                                    else
                                        dataRow["attr2"] = fields[i].Split('=')[0];
                                    dataRow["value"] = fields[i].Split('=')[1];
                                }
                                //else it is just a single result that needs to be placed in value.
                                else
                                    dataRow["value"] = fields[i];
                                data.Rows.Add(dataRow);
                            }
                        }
                    }
                    // The hardware rows are written out under the system GUID prefix, in the
                    // collector data directory, with the V8OSSystem_Data file name prefix.
                    LogQueryResultsConfig logSummaryConfigStringResultsWrapper = new LogQueryResultsConfig();
                    logSummaryConfigStringResultsWrapper.Prefix = options.SystemGuid;
                    logSummaryConfigStringResultsWrapper.DirectoryPath = options.CollectorDataLocation;
                    logSummaryConfigStringResultsWrapper.FilenamePrefix = "V8OSSystem_Data";
                    dbEngine.logDataTableResults(logSummaryConfigStringResultsWrapper, data);
                }
                catch (Exception e)
                {
                    //Write Atl Error
                    LogAtlMessage(LogLevel.Error, AtlErrorCodes.TaskCompletionWarnings, "Exception while processing OS System data: " + e.ToString(), "V8OSSystem_Data");
                }

                // This block also has its own try, so a failure in the generic table does not undo
                // the hardware output that was already written.
                try
                {
                    DataTable dataTable = new DataTable();
                    dataTable = dbEngine.RetrieveTableData(queryText1);
                    DataTable data = new DataTable();
                    //build datatable columns
                    data.Columns.Add("interval_start_utc");
                    data.Columns.Add("interval_end_utc");
                    data.Columns.Add("interval_start_local");
                    data.Columns.Add("interval_end_local");
                    data.Columns.Add("attr1");
                    data.Columns.Add("attr2");
                    data.Columns.Add("value");
                    // These counters are declared outside the row loop. Numbering continues across
                    // source rows instead of restarting, so a second DISK_STATUS row carries on
                    // from the previous count. counterTwo belongs to disk partitions and
                    // counterThree to memory chips.
                    uint counterOne = 0;
                    uint counterTwo = 0;
                    uint counterThree = 0;
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        //If it is a disk status
                        if (dr.ItemArray[4].ToString() == "OS:QUERY::DISK_STATUS::")
                        {
                            string[] fields = dr.ItemArray[5].ToString().Split(NonPrintableAsciiControlChar);
                            string prefix = "OS:QUERY::DISK_STATUS::";

                            // A "Caption" field starts a new disk status entry. Fields before the
                            // first caption get the suffix 0.
                            for (int i = 0; i < fields.Length; i++)
                            {
                                //keep count of entries
                                if (fields[i].Split('=')[0].ToString() == "Caption")
                                    counterOne++;
                                var dataRow = data.NewRow();
                                dataRow["interval_start_utc"] = dr["interval_start_utc"];
                                dataRow["interval_end_utc"] = dr["interval_end_utc"];
                                dataRow["interval_start_local"] = dr["interval_start_local"];
                                dataRow["interval_end_local"] = dr["interval_end_local"];
                                //mark attributes with query name and a counter e.g. OS:QUERY::DISK_STATUS::1
                                dataRow["attr1"] = prefix + counterOne;
                                //if fields[i] isn't just a value in and of itself populate attr2 as the item before the "=" character
                                //and value as the item after the "=" character.
                                if (fields[i].Split('=').Length > 1)
                                {
                                    dataRow["attr2"] = fields[i].Split('=')[0];
                                    dataRow["value"] = fields[i].Split('=')[1];
                                }
                                //else it is just a single result that needs to be placed in value.
                                else
                                    dataRow["value"] = fields[i];
                                data.Rows.Add(dataRow);
                            }
                        }
                        //if it is memory chip data
                        else if (dr.ItemArray[4].ToString().ToString() == "OS:QUERY::MEM_CHIPS::")
                        {
                            string[] fields = dr.ItemArray[5].ToString().Split(NonPrintableAsciiControlChar);
                            string prefix = "OS:QUERY::MEM_CHIPS::";
                            // For memory chips, a "Capacity" field marks the start of a new chip,
                            // so the field order in the value decides the grouping.
                            for (int i = 0; i < fields.Length; i++)
                            {
                                //keep count of entries
                                if (fields[i].Split('=')[0] == "Capacity")
                                    counterThree++;
                                var dataRow = data.NewRow();
                                dataRow["interval_start_utc"] = dr["interval_start_utc"];
                                dataRow["interval_end_utc"] = dr["interval_end_utc"];
                                dataRow["interval_start_local"] = dr["interval_start_local"];
                                dataRow["interval_end_local"] = dr["interval_end_local"];
                                //add query name with an integer count for attribute
                                dataRow["attr1"] = prefix + counterThree;
                                //if fields[i] isn't just a value in and of itself populate attr2 as the item before the "=" character
                                //and value as the item after the "=" character.
                                if (fields[i].Split('=').Length > 1)
                                {
                                    dataRow["attr2"] = fields[i].Split('=')[0];
                                    dataRow["value"] = fields[i].Split('=')[1];
                                }
                                //else it is just a single result that needs to be placed in value.
                                else
                                    dataRow["value"] = fields[i];

                                data.Rows.Add(dataRow);
                            }

                        }
                        //if it is disk partition data
                        else if (dr.ItemArray[4].ToString() == "OS:QUERY::DISK_PARTITION::")
                        {
                            string[] fields = dr.ItemArray[5].ToString().Split(NonPrintableAsciiControlChar);
                            string prefix = "OS:QUERY::DISK_PARTITION::";
                            // For partitions, a "BootPartition" field marks the start of a new
                            // partition entry.
                            for (int i = 0; i < fields.Length; i++)
                            {
                                //keep count of entries
                                if (fields[i].Split('=')[0].ToString() == "BootPartition")
                                    counterTwo++;
                                var dataRow = data.NewRow();
                                dataRow["interval_start_utc"] = dr["interval_start_utc"];
                                dataRow["interval_end_utc"] = dr["interval_end_utc"];
                                dataRow["interval_start_local"] = dr["interval_start_local"];
                                dataRow["interval_end_local"] = dr["interval_end_local"];
                                //mark attributes with query name and a counter e.g. OS:QUERY::DISK_PARTITION::1
                                dataRow["attr1"] = prefix + counterTwo;
                                //if fields[i] isn't just a value in and of itself populate attr2 as the item before the "=" character
                                //and value as the item after the "=" character.
                                if (fields[i].Split('=').Length > 1)
                                {
                                    dataRow["attr2"] = fields[i].Split('=')[0];
                                    dataRow["value"] = fields[i].Split('=')[1];
                                }
                                //else it is just a single result that needs to be placed in value.
                                else
                                    dataRow["value"] = fields[i];

                                data.Rows.Add(dataRow);
                            }
                        }
                        //for any other queries
                        else
                        {
                            //fields delimited by the non-printable ascii character
                            string[] fields = dr.ItemArray[5].ToString().Split(NonPrintableAsciiControlChar);
                            for (int i = 0; i < fields.Length; i++)
                            {
                                var dataRow = data.NewRow();
                                dataRow["interval_start_utc"] = dr["interval_start_utc"];
                                dataRow["interval_end_utc"] = dr["interval_end_utc"];
                                dataRow["interval_start_local"] = dr["interval_start_local"];
                                dataRow["interval_end_local"] = dr["interval_end_local"];
                                //set attribute 1 as the name of the input description
                                dataRow["attr1"] = dr.ItemArray[4].ToString();
                                //if fields[i] isn't just a value in and of itself populate attr2 as the item before the "=" character
                                //and value as the item after the "=" character.
                                if (fields[i].Split('=').Length > 1)
                                {
                                    dataRow["attr2"] = fields[i].Split('=')[0];
                                    dataRow["value"] = fields[i].Split('=')[1];
                                }
                                //else it is an independent string
                                else
                                    dataRow["value"] = fields[i];

                                data.Rows.Add(dataRow);
                            }

                        }
                    }

                    // The generic rows are written with the V8OSSystemGeneric_Data file name
                    // prefix, in the same directory and with the same GUID prefix as the hardware
                    // output.
                    LogQueryResultsConfig logSummaryConfigStringResultsWrapper = new LogQueryResultsConfig();
                    logSummaryConfigStringResultsWrapper.Prefix = options.SystemGuid;
                    logSummaryConfigStringResultsWrapper.DirectoryPath = options.CollectorDataLocation;
                    logSummaryConfigStringResultsWrapper.FilenamePrefix = "V8OSSystemGeneric_Data";
                    dbEngine.logDataTableResults(logSummaryConfigStringResultsWrapper, data);
                }
                catch (Exception e)
                {
                    //Write Atl Error
                    LogAtlMessage(LogLevel.Error, AtlErrorCodes.TaskCompletionWarnings, "Exception while running OS System Generic analyzer task: " + e.ToString(), "V8OSSystemGeneric_Data");
                }
            }
            catch (Exception e)
            {
                // This catch is reached by failures in the attach step and the setup steps, which
                // stop both output tables from being produced.
                LogAtlMessage(LogLevel.Error, AtlErrorCodes.TaskCompletionWarnings, "Exception while running OS System analyzer task: " + e.ToString(), "");
            }
            finally
            {
                // dbEngine stays null if its constructor threw, so the close is only attempted on
                // an instance that exists.
                if(dbEngine != null)
                {
                    dbEngine.CloseDBConnection();
                }
            }
        }
    }
}
