/*
 * Exports SGX feature counters for one system from the collector database to output files. Execute
 * opens a connection to the database file named in the options, runs a query that gathers the SGX
 * counter values into a single row, and writes that result under a header built for the system's
 * GUID. Any exception is logged as an error instead of being thrown, and the connection is closed
 * afterwards whether or not the work succeeded.
 */
using System;
using System.Collections.Generic;
using AnalyzerTask;
using Intel.DCA.Common;

namespace SGXAnalyzer
{
    public class SGXAnalyzerTask : AnalyzerTaskBase
    {
        #region Method (Public)
        public const string ID = "SGXAnalyzerTask";
        public SGXAnalyzerTask(List<string> dependencies, string paramString = null) : base(SGXAnalyzerTask.ID, dependencies, paramString)
        {
        }
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {            
            // Declared outside the try so the finally block can reach it; if construction throws
            // it stays null and no close is attempted.
            DBQueryEngine engine = null;
            try
            {
                engine = new DBQueryEngine();
                engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // The inner select turns the SGX counter rows into four columns, one per input
                // description, taking the max value of each. The outer HAVING COUNT(CPUID_FEATURE)
                // > 0 drops the row when no CPUID_FEATURE value was found, because COUNT skips
                // nulls.
                string sgxFeaturesQuery = "select max(CPUID_FEATURE),max(CPUID_FEATURE_VERSION),max(IS_CAPABLE),max(CAP_GET_STATUS)\r\n"+
                                   "from ( \r\n"+
                                    "select max(case when input_description='HW:SGX::CPUID_FEATURE::' then c.value end) as CPUID_FEATURE, \r\n"+
                                    "max(case when input_description='HW:SGX::CPUID_FEATURE_VERSION::' then c.value end) as CPUID_FEATURE_VERSION,\r\n"+
                                    "max(case when input_description='HW:SGX::IS_CAPABLE::' then c.value end) as IS_CAPABLE,\r\n"+
                                    "max(case when input_description='HW:SGX::CAP_GET_STATUS::' then c.value end) as CAP_GET_STATUS\r\n"+
                                    "from inputs a inner join input_libraries b on a.id_input_library=b.id_input_library\r\n"+
                                    "inner join counters_ull_time_data c on  a.id_input=c.id_input  and a.session_id = c.session_id\r\n"+
                                    "where b.name='SGX' ) group by CPUID_FEATURE HAVING COUNT(CPUID_FEATURE) > 0 ";

                string header = null;
                // The header built here for options.SystemGuid becomes the Prefix of the logged
                // results below.
                engine.GetV8RowHeader(options.SystemGuid, out header, '\u0001');

                LogQueryResultsConfig logOptions = new LogQueryResultsConfig();
                logOptions.Prefix = header;
                logOptions.Query = sgxFeaturesQuery;
                logOptions.DirectoryPath = options.CollectorDataLocation;
                logOptions.FilenamePrefix = "V8SGXFEATURE";
                engine.LogQueryResults(logOptions);

            }
            catch (Exception e)
            {
                // Since nothing is rethrown, a failed export still returns normally to the caller.
                options.Logger.Log(SvcLogger.LogLevel.Error, "Exception while running sgx analyzer task: " + e.ToString());
            }
            finally
            {
                if (engine != null)
                {
                    engine.CloseDBConnection();
                }
            }
        }
        #endregion

    }
}
