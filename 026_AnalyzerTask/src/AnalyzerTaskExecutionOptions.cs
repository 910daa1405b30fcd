using System;

namespace AnalyzerTask
{
    using Intel.DCA.Common;

    /// <summary>
    /// A wrapper class for various aspects of an individual task execution's progress state.
    /// </summary>
    public class AnalyzerTaskExecutionOptions {
        /// <summary>
        /// Backslashes make '/' and ':' literal, so output stays the same whatever the culture's
        /// date and time separators are; for example 03/07/2021 14:05:09.
        /// </summary>
        public const string AnalyzerStandardDateTimeFormat = @"MM\/dd\/yyyy HH\:mm\:ss"; // see https://msdn.microsoft.com/en-us/library/8kb3ddd4.aspx#bor456
        public const string AnalyzerStandardDateFormat = @"MM\/dd\/yyyy";               // see https://msdn.microsoft.com/en-us/library/8kb3ddd4.aspx#bor456
        /// <summary>
        /// Sortable compact stamp for file names, for example 20210307140509.
        /// </summary>
        public const string AnalyzerFileTimeExtFormat = "yyyyMMddHHmmss";
        // START datetime of this analysis process
        public DateTime StartTime { get; set; }

        // LastAnalysisTime is the time when the analysis was last performed before this time (even if not counting analysis versions)
        public DateTime LastAnalysisTime { get; set; }

        // Analyzer version performing the current task
        public Double Version { get; set; }
        
        /// <summary>
        /// Used by LogAtlMessage and copied to the task's Logger before Execute; it must be set
        /// before running any task that logs ATL messages.
        /// </summary>
        public SvcLogger Logger { get; set; }

        // System info
        public string SystemGuid { get; set; }

        public string SystemStag { get; set; }

        // Data collector service name
        public string CollectorServiceName { get; set; }

        // Data collection folder location
        public string CollectorDataLocation { get; set; }

        public string UploadDataLocation { get; set; }

        // CL param to tell analyzer if it should run tasks & rpc sequentially
        public bool bSequentialExecute { get; set; }

        // Local premium preferences folder location
        public string CollectorUserDataLocation { get; set; }

        // Collector installation folder location
        public string CollectorInstallLocation { get; set; }

        public string SystemModel { get; set; }

        public string VersionDate { get; set; }

        public string IdcDatabaseFilename { get; set; }
    }
}
