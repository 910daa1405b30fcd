using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Switches and the message log shared by the whole engine. A host (LegacyAnalyzerTask) sets
    /// the switches before it constructs an Interval and writes the messages out afterwards.
    /// </summary>
    public static class globalData
    {
        /// <summary>
        /// Engine version: below 6 the old Dtree reports are written, from 6 the foreground times
        /// are read first.
        /// </summary>
        public static double Version = 7.0;

        /// <summary>
        /// Build stamp, MM/dd/yyyy HH:mm:ss; every dtConfigInfo parses it as its VersionDate.
        /// </summary>
        public static string BuildDate = "10/08/2014 00:00:00";

        /// <summary>
        /// When set, an Interval runs only with the user's consent (ParticipationController).
        /// </summary>
        public static bool bOptinCheck = true;

        /// <summary>
        /// Unless set, every Interval first asks the ESRV collector to summarize its data.
        /// </summary>
        public static bool bAnalyzerTaskSupport;
        public static bool bScanSamplesForSummary;
        public static bool bGenerateDPTFAndHOTPROCESS;

        /// <summary>
        /// Set by readkeyfile_csv once a key file is read; the samples are then loaded into the
        /// database.
        /// </summary>
        public static bool db_loader_enable;

        /// <summary>
        /// Cores of the last interval, used when its files carry no core count.
        /// </summary>
        public static int ncores;

        /// <summary>
        /// Service name of the ESRV collector, whose registry key gives its program and port.
        /// </summary>
        public static string EsrvRegistryKey;

        // Set by LegacyAnalyzerTask; the engine itself does not read them.
        public static bool bWillCallSummary;
        public static bool bCareProduct;
        public static int MaxCpuFrequency;

        public static List<string> messages = new List<string>();

        public static void addmsg(string msg)
        {
            messages.Add(msg);
        }
    }
}
