using System;
using System.Globalization;
using System.IO;

namespace Intel.DCA.Common
{
    /// <summary>
    /// File logger of the analysis side: every call appends one line
    /// "MM/dd/yyyy HH:mm:ss,LEVEL:entry:text" to the file named at construction. Write failures are
    /// swallowed, so logging never throws to callers.
    /// </summary>
    public class SvcLogger
    {
        /// <summary>
        /// Severity of a line. Callers spell the same level in several ways; each spelling is its own
        /// member so that the line shows the spelling the caller used, in upper case.
        /// </summary>
        public enum LogLevel
        {
            DEBUG, Debug, debug,
            Info,
            WARNING, Warning, WARN, warn,
            ERROR, Error, error, ATLERROR, SvcError,
            FATAL, Fatal, SEVERE, SvcCritical
        }

        /// <summary>
        /// Codes of ATL messages (AnalyzerTaskBase.LogAtlMessage); only their names are written.
        /// </summary>
        public enum AtlErrorCodes
        {
            General,
            NA,
            SOFTWARE,
            SOFTWARE_OUTPUT,
            TASK_ERROR,
            INTERNAL_ERROR,
            ANALYZER_ERROR,
            DATA_PROCESSING_ERROR,
            INVALID_PARAMETER_DATA,
            REPORT_INVALID_CONFIGURATION,
            ERR_ANALYZER_GENERIC_ERROR,
            HL_ANALYZER_GENERIC_ERROR,
            AN_UNHANDLED_EXCEPTION_CAUGHT_WHILE_EXECUTING_ANALYZER_TASK,
            EXPECTED_DATA_MISSING_FROM_DATABASE,
            ATL_INPUT_DATA_NOT_IN_REQUIRED_FORMAT,
            ATL_UNIFIED_DATA_EXTRACTION_FAILURE,
            E_EXCEPTION,
            E_NO_INPUT_DATA,
            E_NO_OUTPUT_DATA,
            W_DATA_NOT_CONSISTENT,
            Error_TextExtract,
            Error_TextExtract_Huge_File,
            TaskCompletionWarnings,
            UnExpectedError,
            UnknownError
        }

        // One lock for every instance, since several loggers may write to the same file.
        private static readonly object FileLock = new object();

        private const int MaxTextLength = 200000;

        private readonly string LogFileName;

        private readonly string EntryName;

        /// <summary>
        /// The file is logFilePath\logFileName; the folder must exist. A file already past
        /// MaxTextLength bytes is started anew.
        /// </summary>
        public SvcLogger(string logFilePath, string entryName, string logFileName)
        {
            EntryName = entryName;
            LogFileName = Path.Combine(logFilePath, logFileName);
            try
            {
                if (File.Exists(LogFileName) && new FileInfo(LogFileName).Length > MaxTextLength)
                {
                    File.Delete(LogFileName);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Log(LogLevel logLevel, string text)
        {
            string line = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "," +
                          logLevel.ToString().ToUpperInvariant() + ":" + EntryName + ":" + text;
            lock (FileLock)
            {
                try
                {
                    File.AppendAllText(LogFileName, line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
