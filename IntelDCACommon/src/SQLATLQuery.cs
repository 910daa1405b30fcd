namespace Intel.DCA.Common
{
    /// <summary>
    /// One report of the generic SQL analyzer task: the rows of GenerateFinalSummary, written as
    /// OUTPUTFILEPREFIX_&lt;time&gt;.V8; CreateIntermediateSummary (after "create table ") and
    /// InsertIntermediateSummary (after "insert into ") fill a work table first when both are given.
    /// </summary>
    public class SQLATLQuery
    {
        public string Name { get; set; }

        public string CreateIntermediateSummary { get; set; }

        public string InsertIntermediateSummary { get; set; }

        public string GenerateFinalSummary { get; set; }

        public string OutputFilePrefix { get; set; }
    }
}
