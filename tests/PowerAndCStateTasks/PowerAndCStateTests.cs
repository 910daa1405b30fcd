using System;
using System.Globalization;
using System.IO;
using System.Linq;
using AnalyzerTask;
using Intel.DCA.Common;
using Intel.DCA.DBAccessLayer;
using Tests.AnalyzerTasks;
using Xunit;

namespace Tests.PowerAndCStateTasks
{
    /// <summary>
    /// A host run on the example database with the rows of stubs/CollectorDatabase/power.sql added.
    /// </summary>
    public class PowerRun : IDisposable
    {
        public readonly HostRun Run = HostRun.After(File.ReadAllText(Path.Combine(Sandbox.RepoRoot, "stubs", "CollectorDatabase", "power.sql")));

        public void Dispose()
        {
            Run.Dispose();
        }
    }

    public class PowerAndCStateTests : IClassFixture<PowerRun>
    {
        private readonly HostRun run;

        public PowerAndCStateTests(PowerRun fixture)
        {
            run = fixture.Run;
        }

        // A sample time as the C-state rows give it in UTC: the collector's local time converted on this machine.
        private static string Utc(string local)
        {
            return CommonHelper.ToDCAReportString(DateTime.Parse(local, CultureInfo.InvariantCulture).ToUniversalTime());
        }

        [Fact]
        public void CStateReportsOneRowPerProcessorAndDayWithItsAverageAndTenPercentBins()
        {
            string[] files = Directory.GetFiles(run.UploadDir, "V8CSTATE??????????????.V8");
            Assert.True(files.Length == 1, run.Box.Output + run.Log);
            string day1 = Utc("2024-03-04 09:00:00") + "|" + Utc("2024-03-04 09:30:00") + "|2024-03-04 09:00:00|2024-03-04 09:30:00|2024-03-04 00:00:00|2|";
            Assert.Equal(new[] { HostRun.Guid + "|" + day1 + "0|55|0|1|0|0|0|0|0|0|0|1|0",
                                 HostRun.Guid + "|" + day1 + "1|50|1|0|0|0|0|0|0|0|0|0|1",
                                 HostRun.Guid + "|" + Utc("2024-03-05 08:00:00") + "|" + Utc("2024-03-05 09:00:00") +
                                 "|2024-03-05 08:00:00|2024-03-05 09:00:00|2024-03-05 00:00:00|3|0|60|0|0|0|0|0|1|1|1|0|0|0" },
                         File.ReadAllLines(files[0]).Select(line => line.Replace('\u0001', '|')));
        }

        [Fact]
        public void PowerStateReportsSStatesAndDropsTheIdleStartThatASuspendFollowsWithinTenSeconds()
        {
            Assert.Equal(new[] { "2024-03-04 11:00:05|SystemDown|Suspend", "2024-03-04 12:00:00|SystemUp|Resume" }, run.Report("V8SSTATE"));
            Assert.Equal(new[] { "2024-03-04 10:00:00|IdleStart", "2024-03-04 10:20:00|IdleEnd", "2024-03-04 12:00:30|IdleEnd" }, run.Report("V8IDLE"));
        }
    }

    public class PowerAndCStateWithoutInputsTests
    {
        [Fact]
        public void OnTheExampleAloneTheTasksWriteNoReportsAndCStateLogsItsAtlError()
        {
            using (HostRun run = new HostRun())
            {
                Assert.Contains("ERROR:AnalyzerTaskScheduler:[_ETLFORMAT_]\u0001" + HostRun.Guid + "\u00011.0.0.0\u0001CStateAnalyzerTask\u0001ANALYZER_ERROR\u0001No C State counter found.", run.Log);
                Assert.Contains("No Data. Nothing to report here: IdleStateReport", run.Log);
                Assert.Empty(Directory.GetFiles(run.UploadDir, "V8CSTATE*").Concat(Directory.GetFiles(run.UploadDir, "V8IDLE*")));
            }
        }
    }

    public class StatConfigTests
    {
        [Fact]
        public void StatConfigRunsItsQueryAndWritesTheDailyRowsToItsFile()
        {
            using (Sandbox box = new Sandbox())
            {
                string database = Path.Combine(box.Root, "idc.sqlite");
                using (DBQueryEngine engine = new DBQueryEngine())
                {
                    engine.InitDBConnection(database, null);
                    foreach (string file in new[] { "schema.sql", "example.sql" })
                    {
                        engine.RunQuery(File.ReadAllText(Path.Combine(Sandbox.RepoRoot, "stubs", "CollectorDatabase", file)));
                    }
                }
                StatConfig stat = new StatConfig();
                stat.Initialize("V8C0_DAILY", new AnalyzerTaskExecutionOptions
                {
                    IdcDatabaseFilename = database,
                    CollectorDataLocation = box.DataDir,
                    SystemGuid = HostRun.Guid,
                    Logger = new SvcLogger(box.Root, "StatConfig", "log.txt")
                });
                stat.Metric("HW::CORE:C0:PERCENT:");
                stat.AggregationType = StatConfig._AggregationTypes.Day;
                stat.AddMaximumValue();
                stat.AddAverageValue();
                stat.AddRecordCount();
                stat.SendToFile(stat.Build());

                string[] reports = Directory.GetFiles(box.DataDir, "V8C0_DAILY_*.V8");
                Assert.Single(reports);
                Assert.Equal(new[] { HostRun.Guid + "\u0001" + HostRun.Interval + "\u000155\u00012024-03-04\u0001HW::CORE:C0:PERCENT:\u000194\u00011\u000155\u000130\u00012" },
                             File.ReadAllLines(reports[0]));
            }
        }
    }
}
