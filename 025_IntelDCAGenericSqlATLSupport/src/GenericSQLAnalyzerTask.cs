/*
 * Runs policy-supplied SQL analyses against an intermediate database file that has the main
 * collector database attached as IDC_DATABASE. Execute reads the policy config, sets the
 * intermediate file path, builds a valid-session table and an analysis-interval view, then runs
 * each configured query. Each query may create and fill an intermediate summary table before its
 * final summary query's results are written to files. Every statement is first checked by
 * ValidateSQLQuery, which splits it into tokens and rejects any token found in the policy's
 * keyword blacklist by throwing NotSupportedSQLQueryKeywordException.
 */
using AnalyzerTask;
using Intel.DCA.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Intel.DCA.GenericSqlATLSupport
{
    public class GenericSQLAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Hides the base class ID and is also passed to the base constructor as this task's
        /// identifier.
        /// </summary>
        public new const string ID = "GenericSQLAnalyzerTask";

        /// <summary>
        /// Assigned by Execute from the policy; the private helpers and ValidateSQLQuery read it
        /// without a null check, so they are only valid after Execute has set it.
        /// </summary>
        protected GenericSQLATLConfig SQLATLConfig { get; set; }

        private string new_db_file_;
        /// <summary>
        /// Full path of the intermediate database, built in Execute before any helper opens a
        /// connection.
        /// </summary>
        public string new_db_file
        {
            get { return new_db_file_; }
            set { new_db_file_ = value; }
        }

        public GenericSQLAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {
            
        }

        /// <summary>
        /// Each caller opens its own engine, so every step connects to the same intermediate file
        /// and re-attaches the collector database. Single quotes in the filename are doubled so the
        /// path stays one SQL string literal, and a null filename becomes an empty literal.
        /// </summary>
        private void InitAndAttachDB(DBQueryEngine new_db_engine)
        {
            new_db_engine.InitDBConnection(new_db_file, Logger);

            string attach_cmd = "ATTACH '" + (ExecutionOption.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
            new_db_engine.RunQuery(attach_cmd);
        }

        /// <summary>
        /// All three statements are validated before the completeness check, so a blacklisted
        /// keyword throws here even if another statement is missing. That exception is not caught
        /// in this method, so it reaches Execute's catch and skips every query in the loop.
        /// </summary>
        private void CreateValidSessionTableAndAnalysisInterval()
        {
            ValidateSQLQuery(SQLATLConfig.CreateValidSessionIDs);
            ValidateSQLQuery(SQLATLConfig.InsertValidSessionIDs);
            ValidateSQLQuery(SQLATLConfig.CreateAnalysisInterval);

            if (!(!string.IsNullOrWhiteSpace(SQLATLConfig.CreateValidSessionIDs)
                && !string.IsNullOrWhiteSpace(SQLATLConfig.InsertValidSessionIDs)
                && !string.IsNullOrWhiteSpace(SQLATLConfig.CreateAnalysisInterval)))
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "ValidSession table and analysis interval view have not been created due to incomplete queries. Please check the policy.");
                return;
            }

            using (DBQueryEngine new_db_engine = new DBQueryEngine())
            {
                InitAndAttachDB(new_db_engine);

                // The policy stores only the statement body; the verb is prepended here. For
                // example, a config value of "vs AS SELECT ..." runs as "create table vs AS SELECT
                // ...".
                string create_table = "create table " + SQLATLConfig.CreateValidSessionIDs;
                string insert_table = "insert into " + SQLATLConfig.InsertValidSessionIDs;
                string create_analysis_interval = "create view " + SQLATLConfig.CreateAnalysisInterval;

                new_db_engine.RunQuery(create_table);
                new_db_engine.RunQuery(insert_table);
                new_db_engine.RunQuery(create_analysis_interval);
            }
        }

        /// <summary>
        /// Unlike the setup step, failures here, including blacklist exceptions, are caught and
        /// logged, so one bad query does not stop later queries in the loop.
        /// </summary>
        private void ExecuteSQLQuery(SQLATLQuery query)
        {
            // This check comes before the timer starts, so a null query produces no timing log.
            if (query == null)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "ExecuteSQLQuery: No query specified. returns here.");
                return;
            }

            // For performance report
            DateTime start = DateTime.Now;
            Logger.Log(SvcLogger.LogLevel.Info, "ExecuteSQLQuery started. Query: " + query.Name);

            try
            {
                // This code validates the queries that the user may have edited.
                ValidateSQLQuery(query.CreateIntermediateSummary);
                ValidateSQLQuery(query.InsertIntermediateSummary);
                ValidateSQLQuery(query.GenerateFinalSummary);

                if (string.IsNullOrWhiteSpace(query.GenerateFinalSummary))
                {
                    Logger.Log(SvcLogger.LogLevel.Warning, query.Name + " does not have final summary query to execute. Please check the policy.");
                    // This return is inside the try, so the finally block still logs the elapsed
                    // time.
                    return;
                }

                using (DBQueryEngine new_db_engine = new DBQueryEngine())
                {
                    InitAndAttachDB(new_db_engine);

                    // Both intermediate statements present runs them, both absent is allowed, and
                    // exactly one present is a policy error that skips the final query.
                    if (!(string.IsNullOrWhiteSpace(query.CreateIntermediateSummary) || string.IsNullOrWhiteSpace(query.InsertIntermediateSummary)))
                    {
                        string create_table = "create table " + query.CreateIntermediateSummary;
                        string insert_table = "insert into " + query.InsertIntermediateSummary;

                        new_db_engine.RunQuery(create_table);
                        new_db_engine.RunQuery(insert_table);
                    }
                    else if (string.IsNullOrWhiteSpace(query.CreateIntermediateSummary) && string.IsNullOrWhiteSpace(query.InsertIntermediateSummary))
                    {
                        Logger.Log(SvcLogger.LogLevel.Info, "No intermediate summary for the query: " + query.Name);
                    }
                    else
                    {
                        Logger.Log(SvcLogger.LogLevel.Warning, "Incomplete intermediate summary for the query: "
                            + query.Name + ". Please check the policy.  Return here without executing the final summary query.");
                        return;
                    }

                    string sql = query.GenerateFinalSummary;
                    // The final query's rows are written under the collector data location, with
                    // the system GUID and the query's output prefix used to name the files.
                    LogQueryResultsConfig results_config = new LogQueryResultsConfig();
                    results_config.Query = sql;
                    results_config.Prefix = ExecutionOption.SystemGuid;
                    results_config.DirectoryPath = ExecutionOption.CollectorDataLocation;
                    results_config.FilenamePrefix = query.OutputFilePrefix;
                    new_db_engine.LogQueryResults(results_config);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "ExecuteSQLQuery for " + query.Name + " failed. Details: " + ex.ToString());
            }
            finally
            {
                // For performance report
                DateTime end = DateTime.Now;
                TimeSpan duration = end - start;
                Logger.Log(SvcLogger.LogLevel.Info, "ExecuteSQLQuery finished.  Query: " + query.Name + ". Execution time: " + duration.TotalMilliseconds);
            }
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            if (PolicyManager.Instance == null || PolicyManager.Instance.Policy == null)
            {
                Logger.Log(SvcLogger.LogLevel.Error, string.Format("No policy available for {0}. return here.", ID));
                return;
            }

            SQLATLConfig = PolicyManager.Instance.Policy.SQLATLConfig;
            if (SQLATLConfig == null)
            {
                options.Logger.Log(SvcLogger.LogLevel.Info, "No SQL ATL Config found");
                return;
            }

            // When no name is given, the default is written back into the shared policy object,
            // not just used locally.
            if (string.IsNullOrWhiteSpace(SQLATLConfig.IntermediateDBName))
            {
                SQLATLConfig.IntermediateDBName = "genericSQLATL.atldb";
            }
            // The file lives in the folder taken from the options passed to Execute, while result
            // files use ExecutionOption's data location.
            new_db_file = Path.Combine(options.CollectorDataLocation, SQLATLConfig.IntermediateDBName);

            try
            {
                // This runs before the query loop, so any view or table it creates exists in the
                // file before the first query runs.
                CreateValidSessionTableAndAnalysisInterval();

                foreach (var atl in SQLATLConfig.SQLATLQueries)
                {
                    ExecuteSQLQuery(atl);
                }
            }
            catch (Exception ex)
            {
                options.Logger.Log(SvcLogger.LogLevel.Error, "Exception while running Generic SQL analyzer task: " + ex.ToString());
            }
        }

        protected virtual string[] SQLTokenizer(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return new string[] { };
            }
            // Splitting on an empty char array splits on whitespace, and rejoining with commas
            // turns every whitespace run into a delimiter. For example, "select a.b\nfrom t;"
            // becomes "select,a.b,from,t;" and then the tokens select, a, b, from, t.
            var modifiedQuery = string.Join(",", query.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries));
            string[] delimiterChars = { ",", ".", ";", "+", "-", "*", "/", "(", ")" };
            return modifiedQuery.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Prevent SQL injection by validating queries against the keyword blacklists specified in 
        /// the policy for this task, in GenericSQLATLConfig.NotAllowedSQLKeywords.  For example, update, insert, delete, 
        /// etc should not be allowed queries.
        /// </summary>
        protected virtual bool ValidateSQLQuery(string query, bool throwExceptionOnNoQuery = false)
        {
            // An empty or whitespace query passes unless the caller asks for an exception; no path
            // returns false, so callers treat a thrown exception as the only rejection.
            if (string.IsNullOrWhiteSpace(query))
            {
                if (throwExceptionOnNoQuery)
                {
                    throw new System.ApplicationException("No query to validate");
                }
                return true;
            }

            // The query is lowercased but the blacklist is not, so only lowercase blacklist
            // entries can ever match. Intersect compares whole tokens exactly and yields each
            // match once, so "deleted" does not match "delete".
            var tokens = SQLTokenizer(query.ToLower());
            var matches = tokens.Intersect(SQLATLConfig.NotAllowedSQLKeywords);

            if (matches.IsAny())
            {
                throw new NotSupportedSQLQueryKeywordException(query, matches);
            }

            return true;
        }
    }

    /// <summary>
    /// This exception is thrown when the query contains keywords that are not supported.  For example, 
    /// if a malicious user has a query that deletes certain events from the database, we prevent this 
    /// behavior by specifying a list of not-allowed SQL keywords in the policy for the task, and then
    /// throwing this exception when the query contains one of the not allowed SQL keywords.
    /// </summary>
    public class NotSupportedSQLQueryKeywordException : Exception
    {
        private string _query;
        public string Query
        {
            get { return _query; }
            protected set { _query = value; }
        }

        private IEnumerable<string> _notSupportedKeywords;
        public IEnumerable<string> NotSupportedSQLKeywords
        {
            get { return _notSupportedKeywords; }
            protected set { _notSupportedKeywords = value; }
        }

        /// <summary>
        /// This is static so it can build the message in the base constructor call, before the
        /// instance properties are assigned.
        /// </summary>
        protected static string GetMessage(string query, IEnumerable<string> keywords)
        {
            return "Query contains not supported SQL keywords: " + string.Join(", ", keywords) + ". Original Query: " + query;
        }

        /// <summary>
        /// Only this constructor fills Query and NotSupportedSQLKeywords; the others leave both
        /// null. The stored keywords are the sequence passed in, which ValidateSQLQuery supplies as
        /// its Intersect result.
        /// </summary>
        public NotSupportedSQLQueryKeywordException(string query, IEnumerable<string> notSupportedKeywords)
            : base(GetMessage(query, notSupportedKeywords))
        {
            this.Query = query;
            this.NotSupportedSQLKeywords = notSupportedKeywords;
        }

        public NotSupportedSQLQueryKeywordException(string message)
            : base(message)
        {

        }

        public NotSupportedSQLQueryKeywordException(string message, Exception innerException)
            : base(message, innerException)
        {

        }


        /// <summary>
        /// This constructor restores only the base exception state; Query and
        /// NotSupportedSQLKeywords stay null.
        /// </summary>
        protected NotSupportedSQLQueryKeywordException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }
}
