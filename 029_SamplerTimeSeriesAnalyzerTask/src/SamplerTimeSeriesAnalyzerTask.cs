/*
 * Runs one fixed SQL query against the IDC database and hands it to the query engine to log its
 * results under a header row and file name prefix. The rows are sampler readings grouped by
 * measurement time and private_data, with one column per metric name. Execute opens the
 * connection, builds the header from the system GUID, and passes the query, header, output
 * directory and prefix to LogQueryResults in one config object. Any exception is logged and
 * swallowed, and the connection is closed in every case.
 */
using System;
using System.Collections.Generic;

using AnalyzerTask;

using Intel.DCA.Common;
using static Intel.DCA.Common.SvcLogger;

namespace SamplerTimeSeriesAnalyzerTask
{
    /// <summary>
    /// Represents an Sampler time series analyzer task.
    /// </summary>
    public class SamplerTimeSeriesAnalyzerTask : AnalyzerTaskBase
    {
        #region Const

        /// <summary>
        /// Passed to the base constructor as the task ID and used as the source tag for ATL error
        /// messages.
        /// </summary>
        private const string ID = "SamplerTimeSeriesAnalyzerTask";
        /// <summary>
        /// Given to LogQueryResults as the FilenamePrefix; it is an instance field, not a const.
        /// </summary>
        private string SamplerAtlFilePrefix = "V8_1_TS_SAMPLER";

        #endregion // Const

        #region Constructor
        /// <summary>
        /// Constructs an instance of a sampler time series analyzer task.
        /// </summary>
        /// <param name="dependencies">List of task IDs that this task depends on</param>
        /// <param name="paramString">The task parameters represented as a string</param>
        public SamplerTimeSeriesAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {
        }
        #endregion // Constructor

        /// <summary>
        /// This method creates and populates the intermediate table used to generate the collector report
        /// </summary>
        /// <param name="options">IDC database file name, Collector datalocation, logger</param>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Created outside the try block so that the finally block can still call
            // CloseDBConnection when InitDBConnection throws.
            DBQueryEngine samplerDBEngine = new DBQueryEngine();

            try
            {
                // Must run before GetV8RowHeader and LogQueryResults, since both use this engine's
                // connection.
                samplerDBEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // Each (measurement_time, private_data) group becomes one output row: every column
                // takes the max of a CASE that yields u.value only for its own input_description
                // and -1 for every other row. A group with rows IA_FREQ=1800 and GT_FREQ=300 gives
                // IA_FREQ_MHz 1800, GT_FREQ_MHz 300 and -1 in every other column. Only inputs from
                // the library named QNR_SAMPLER are kept, along with rows that have a non-null
                // time and private_data above zero. The time is formatted to whole seconds.
                string query = @"select strftime('%Y-%m-%d %H:%M:%S', measurement_time),
                                        private_data,
                                        max(case when i.input_description='IA_FREQ' then u.value else -1 end) as IA_FREQ_MHz,
	                                    max(case when i.input_description='GT_FREQ' then u.value else -1 end) as GT_FREQ_MHz,
	                                    max(case when i.input_description='RING_FREQ' then u.value else -1 end) as RING_FREQ_MHz,
	                                    max(case when i.input_description='IA_OS_REQUEST_FREQ' then u.value else -1 end) as         IA_OS_REQUEST_FREQ_MHz,
	                                    max(case when i.input_description='GT_OS_REQUEST_FREQ' then u.value else -1 end) as GT_OS_REQUEST_FREQ_MHz,
	                                    max(case when i.input_description='RING_OS_REQUEST_FREQ' then u.value else -1 end) as RING_OS_REQUEST_FREQ_MHz,
	                                    max(case when i.input_description='IA_C0_CORES_COUNT' then u.value else -1 end) as IA_C0_CORES_COUNT,
	                                    max(case when i.input_description='IA_C3_CORES_COUNT' then u.value else -1 end) as IA_C3_CORES_COUNT,
	                                    max(case when i.input_description='IA_C6_CORES_COUNT' then u.value else -1 end) as IA_C6_CORES_COUNT,
	                                    max(case when i.input_description='GT_C0_SLICES' then u.value else -1 end) as GT_C0_SLICES,
	                                    max(case when i.input_description='GT_C6_SLICES' then u.value else -1 end) as GT_C6_SLICES,
	                                    max(case when i.input_description='IA_VOLTAGE_MICRO_VOLTS' then u.value else -1 end) as IA_VOLTAGE_MICRO_VOLTS,
	                                    max(case when i.input_description='GT_VOLTAGE_MICRO_VOLTS' then u.value else -1 end) as GT_VOLTAGE_MICRO_VOLTS,
	                                    max(case when i.input_description='IA_TEMP_CORE_0' then u.value else -1 end) as IA_TEMP_CORE_0,
	                                    max(case when i.input_description='IA_TEMP_CORE_1' then u.value else -1 end) as IA_TEMP_CORE_1,
	                                    max(case when i.input_description='IA_TEMP_CORE_2' then u.value else -1 end)as IA_TEMP_CORE_2,
	                                    max(case when i.input_description='IA_TEMP_CORE_3' then u.value else -1 end) as IA_TEMP_CORE_3,
	                                    max(case when i.input_description='IA_TEMP_CORE_4' then u.value else -1 end) as IA_TEMP_CORE_4,
	                                    max(case when i.input_description='IA_TEMP_CORE_5' then u.value else -1 end) as IA_TEMP_CORE_5,
	                                    max(case when i.input_description='IA_TEMP_CORE_6' then u.value else -1 end) as IA_TEMP_CORE_6,
	                                    max(case when i.input_description='IA_TEMP_CORE_7' then u.value else -1 end) as IA_TEMP_CORE_7,
	                                    max(case when i.input_description='GT_SLICES_TEMP' then u.value else -1 end) as GT_SLICES_TEMP,
	                                    max(case when i.input_description='IA_CLIPPING_CAUSE' then u.value else -1 end) as IA_CLIPPING_CAUSE,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_0' then u.value else -1 end) as ICCP_REQUEST_CORE_0,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_1' then u.value else -1 end) as ICCP_REQUEST_CORE_1,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_2' then u.value else -1 end) as ICCP_REQUEST_CORE_2,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_3' then u.value else -1 end) as ICCP_REQUEST_CORE_3,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_4' then u.value else -1 end) as ICCP_REQUEST_CORE_4,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_5' then u.value else -1 end) as ICCP_REQUEST_CORE_5,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_6' then u.value else -1 end) as ICCP_REQUEST_CORE_6,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_7' then u.value else -1 end) as ICCP_REQUEST_CORE_7,
	                                    max(case when i.input_description='ICCP_REQUEST_GT' then u.value else -1 end) as ICCP_REQUEST_GT,
	                                    max(case when i.input_description='PKG_CSTATE' then u.value else -1 end) as PKG_CSTATE
	   
	                                    from inputs i inner join INPUT_LIBRARIES l 
	                                      inner join counters_ull_time_data u on i.id_input=u.id_input and i.session_id=u.session_id
                                    and i.id_input_library=l.id_input_library where l.name='QNR_SAMPLER' and measurement_time is not null 
                                        and u.private_data > 0
                                    group by measurement_time,private_data";

                // Filled by GetV8RowHeader through the out parameter, so its null starting value
                // is always replaced before it is used.
                string rowHeader = null;
                // The header labels are joined with this control character, not a comma.
                char labelSeparator = '\u0001';
                // Builds the header for this system from options.SystemGuid before the query is
                // logged.
                samplerDBEngine.GetV8RowHeader(options.SystemGuid, out rowHeader, labelSeparator);
                // Groups everything LogQueryResults needs into one object, so the query, header
                // and output location travel together.
                LogQueryResultsConfig logConfig = new LogQueryResultsConfig();
                logConfig.Query = query;
                // The header from GetV8RowHeader becomes the Prefix of the logged results.
                logConfig.Prefix = rowHeader;
                // Results go to the collector's data location taken from the execution options.
                logConfig.DirectoryPath = options.CollectorDataLocation;
                logConfig.FilenamePrefix = SamplerAtlFilePrefix;
                // Runs the query and logs its rows with the settings above. Any exception thrown
                // here goes to the catch block.
                samplerDBEngine.LogQueryResults(logConfig);

            }
            catch (Exception ex)
            {
                // The exception text is written to the ATL log with a general error code, tagged
                // with this task's ID.
                LogAtlMessage(LogLevel.Error, AtlErrorCodes.General, ("Exception while running Sampler analyzer task: " + ex.ToString()), ID);
                // The same exception is also written to the task's own logger. Execute then
                // returns normally, so a caller cannot tell from the call alone that the task
                // failed.
                options.Logger.Log(LogLevel.Error, "Exception while running Sampler_TS Analyzer Task " + ex.ToString());
            }
            finally
            {
                // Runs on success and failure alike, including when the connection never opened,
                // so the engine is not left holding a connection.
                samplerDBEngine.CloseDBConnection();
            }
        }
    }
}
