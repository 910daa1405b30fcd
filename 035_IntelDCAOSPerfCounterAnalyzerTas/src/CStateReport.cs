/*
 * Report whose output file name comes from CStateAnalyzerTask.GetFilePrefix.
 */
using System.Collections.Generic;
using Intel.DCA.DBAccessLayer;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    /// <summary>
    /// C State Report
    /// </summary>
    public class CStateReport : Report<CStateSummary>
    {
        public CStateReport(IEnumerable<CStateSummary> summaries)
            : base(CStateAnalyzerTask.GetFilePrefix(), summaries)
        {
        }
    }
}
