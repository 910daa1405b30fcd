using System.Collections.Generic;

namespace Intel.DCA.Common
{
    /// <summary>
    /// The queries of the generic SQL analyzer task (PolicyContent.SQLATLConfig). The task runs them in
    /// IntermediateDBName (a work database beside the collected data, with the collector database
    /// attached as IDC_DATABASE), each statement without its leading keywords: CreateValidSessionIDs
    /// follows "create table ", InsertValidSessionIDs "insert into ", CreateAnalysisInterval
    /// "create view ". A statement holding one of NotAllowedSQLKeywords (lower case) is refused.
    /// </summary>
    public class GenericSQLATLConfig
    {
        public string IntermediateDBName { get; set; }

        public string CreateValidSessionIDs { get; set; }

        public string InsertValidSessionIDs { get; set; }

        public string CreateAnalysisInterval { get; set; }

        public List<SQLATLQuery> SQLATLQueries { get; set; } = new List<SQLATLQuery>();

        public List<string> NotAllowedSQLKeywords { get; set; } = new List<string>();
    }
}
