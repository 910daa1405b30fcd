/*
 * Runs the `Analyzer` interval analysis for the span from the last analysis time to this run's
 * start. It then writes the messages the analyzer gathered to `log.txt` in the upload folder.
 * `Execute` returns on null options and otherwise calls `RunAnalyzerDll`, which calls
 * `AnalyzeInterval`. `AnalyzeInterval` sets the shared `Analyzer.globalData` settings before
 * constructing the `Interval`, so that object is created with this task's values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Intel.DCA.Common;


namespace AnalyzerTask
{
    public class LegacyAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "LegacyAnalyzerTask";

        public LegacyAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) 
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            if (options == null)
            {
                return;
            }

            RunAnalyzerDll(options);
        }


        /// <summary>
        /// Return true on success
        /// </summary>
        public bool RunAnalyzerDll(AnalyzerTaskExecutionOptions options)
        {
            AnalyzeInterval(options);
            return true;
        }


        public void AnalyzeInterval(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                Analyzer.globalData.bOptinCheck = true;
                Analyzer.globalData.bWillCallSummary = false;
                Analyzer.globalData.bCareProduct = false;
                Analyzer.globalData.Version = 7;
                Analyzer.globalData.bScanSamplesForSummary = true;
                Analyzer.globalData.bGenerateDPTFAndHOTPROCESS = true;
                // The collector service name is passed as the analyzer's registry key value.
                Analyzer.globalData.EsrvRegistryKey = options.CollectorServiceName;
                Analyzer.Interval.dtConfigInfo tdtConfig = new Analyzer.Interval.dtConfigInfo(Analyzer.Interval.dtConfigInfo.SaveDtreeFlag.No,
                    Analyzer.Interval.dtConfigInfo.SaveForUploadFlag.Yes, Analyzer.Interval.dtConfigInfo.SaveAsPreviousFlag.No, "");
                Analyzer.Interval.dtSysInfo daInfo = new Analyzer.Interval.dtSysInfo(options.SystemGuid, options.SystemStag, null);

                // Set from the system info just built, and before the `Interval` is constructed.
                Analyzer.globalData.MaxCpuFrequency = Convert.ToInt32(daInfo.MaxClockSpeed);
                tdtConfig.SaveDatForUpload = Analyzer.Interval.dtConfigInfo.SaveDatForUploadFlag.Grant;
                tdtConfig.RequestPeerRept = Analyzer.Interval.dtConfigInfo.RequestPeerReptFlag.Grant;

                string uploaddirectory = options.UploadDataLocation;

                // Creates the upload folder before `log.txt` is written into it.
                if (!Directory.Exists(uploaddirectory))
                {
                    Directory.CreateDirectory(uploaddirectory);
                }

                // Covers the collector data folder from `LastAnalysisTime` to `StartTime`, with
                // the configuration and system info set above.
                Analyzer.Interval interval = new Analyzer.Interval(options.CollectorDataLocation, options.LastAnalysisTime, options.StartTime, tdtConfig, daInfo);

                // Opened with append set to false, so each run replaces the previous `log.txt`.
                using (StreamWriter sw = new StreamWriter(Path.Combine(uploaddirectory, "log.txt"), false, new UTF8Encoding()))
                {
                    foreach (var s in Analyzer.globalData.messages)
                        sw.WriteLine(s);
                }

                // Clearing the shared message list keeps this run's messages out of the next run's
                // log.
                Analyzer.globalData.messages.Clear();
            }
            catch (Exception e)
            {
                // Any exception is logged as `SEVERE` and not rethrown, so `Execute` returns
                // normally.
                options.Logger.Log(SvcLogger.LogLevel.SEVERE, "Failed on AnalyzeInterval with " + e.Message);
            }
        }
    }
}
