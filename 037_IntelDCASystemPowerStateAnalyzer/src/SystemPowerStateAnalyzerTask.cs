/*
 * Runs the power-state analysis as an analyzer task. It opens a data context and queries the four
 * power-state descriptions. When data comes back, it transforms and analyzes it into the S-state
 * and idle report files; otherwise it logs a warning through the task.
 */
using System.Collections.Generic;
using AnalyzerTask;
//include DBAccessLayer
using Intel.DCA.DBAccessLayer;
using Intel.DCA.DBAccessLayer.DbMainContext;
using Intel.DCA.Common;

namespace Intel.DCA.SystemPowerStateAnalyzerTask
{
    public class SystemPowerStateAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "SystemPowerStateAnalyzerTask";

        /// <summary>
        /// Registers under ID and passes the dependencies and the optional parameter string to the
        /// base.
        /// </summary>
        public SystemPowerStateAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString) { }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // The context is disposed when the block ends; Analyze runs inside the block, so all
            // lazy enumeration of the events finishes while the context is still open.
            using (DCADataContext db = DCADBHelper.GetDCADataContext(false))
            {
                SystemPowerStat systemPowerStat = new SystemPowerStat {
                    OutputFolder = options.CollectorDataLocation,
                    DCAGuid = options.SystemGuid,
                    Logger = options.Logger
                };
                DCADBQueryResult queryResult = systemPowerStat.ExecuteDBQuery(db, SystemPowerStat.SystemPowerStatInputs);
                // This is the same null test Transform makes, so Transform never returns null
                // here, and the no-data warning goes through the task's log instead.
                if (queryResult != null && queryResult.UnsignedLongData != null)
                {
                    IEnumerable<SystemPowerStatEvent> events = systemPowerStat.Transform(queryResult);
                    systemPowerStat.Analyze(events);
                }
                else
                {
                    //log : there is no data to anaylyze...
                    LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.UnknownError, "No SystemPowerState data to analyze.");
                }
            }
        }
    }
}
