namespace Intel.DCA.Common
{
    /// <summary>
    /// Where and how DBQueryEngine.LogQueryResults / logDataTableResults write a report: the file
    /// DirectoryPath\FILENAMEPREFIX_yyyy-MM-dd-H-mm-ss.V8, each row led by Prefix; Query is the SQL
    /// that LogQueryResults runs.
    /// </summary>
    public class LogQueryResultsConfig
    {
        public string Prefix { get; set; }

        public string DirectoryPath { get; set; }

        public string FilenamePrefix { get; set; }

        public string Query { get; set; }
    }
}
