/*
 * Collects trace lines from the whole program through one shared instance and writes them to a
 * file in LogDirectory. LogDirectory starts as the ProgramData default and moves with Initialize
 * or ChangeLogDirectory. Until Initialize sets a file name, every line goes to
 * System.Diagnostics.Trace instead. Every Trace overload feeds Write, which formats the line and
 * appends it under a lock, and SaveLogFile puts whole documents in the same directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using DSAUtility.Interfaces;

namespace DSAUtility
{
    /// <summary>
    /// Writes the log file of the running program into the log directory, and saves documents
    /// beside it. Until Initialize names the file, lines go to System.Diagnostics.Trace only.
    /// </summary>
    public class LoggingController : ILogging
    {
        /// <summary>
        /// The log file name used by Initialize(directory): the service name with a .log extension.
        /// </summary>
        private const string DEFAULT_LOG_FILE_NAME = Common.DSA_SERVICE_NAME + ".log";

        private static readonly LoggingController _instance = new LoggingController();
        /// <summary>
        /// Serialises file appends across threads, so lines written by different threads do not
        /// interleave.
        /// </summary>
        private readonly object _writeLock = new object();
        /// <summary>
        /// Null until Initialize runs; Write checks it to choose between Trace output and the file.
        /// </summary>
        private string _logFileName;

        public static LoggingController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The directory of the log file and of the files saved by SaveLogFile.
        /// </summary>
        public string LogDirectory { get; private set; }

        private LoggingController()
        {
            LogDirectory = GetDefaultLoggingDirectory();
        }

        public void Initialize(string directory)
        {
            Initialize(directory, DEFAULT_LOG_FILE_NAME);
        }

        public void Initialize(string directory, string fileName)
        {
            _logFileName = fileName;
            // The directory is created here, and if creating it throws, the exception reaches the
            // caller.
            ChangeLogDirectory(directory);
        }

        public void ChangeLogDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
            LogDirectory = directory;
        }

        /// <summary>
        /// The product's folder under ProgramData.
        /// </summary>
        public string GetDefaultLoggingDirectory()
        {
            // The ProgramData variable is read first; when it is not set, the common application
            // data folder is used.
            var programData = Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(programData, Common.DSA_INSTALL_DIR);
        }

        public void TraceInformation(string message, Type type, string context = "", string functionName = "")
        {
            Write("Information", message, null, type, context, functionName);
        }

        public void TraceWarning(string message, Type type, string context = "", string functionName = "")
        {
            Write("Warning", message, null, type, context, functionName);
        }

        public void TraceWarning(string message, Exception exception, Type type, string context = "", string functionName = "")
        {
            Write("Warning", message, exception, type, context, functionName);
        }

        public void TraceError(string message, Type type, string context = "", string functionName = "")
        {
            Write("Error", message, null, type, context, functionName);
        }

        public void TraceError(string message, Exception exception, Type type, string context = "", string functionName = "")
        {
            Write("Error", message, exception, type, context, functionName);
        }

        /// <summary>
        /// The exception's message becomes the log message, and the full exception is still
        /// appended to the line.
        /// </summary>
        public void TraceError(Exception exception, Type type, string context = "", string functionName = "")
        {
            Write("Error", exception.Message, exception, type, context, functionName);
        }

        /// <summary>
        /// Saves content (a downloaded document, a device list) as fileName in the log directory.
        /// </summary>
        public void SaveLogFile(string content, string fileName)
        {
            try
            {
                // The directory is created on every call in case it is missing. An existing file
                // of that name is overwritten, and any failure is logged rather than thrown.
                Directory.CreateDirectory(LogDirectory);
                File.WriteAllText(Path.Combine(LogDirectory, fileName), content);
            }
            catch (Exception ex)
            {
                TraceError("Failed to save " + fileName, ex, GetType());
            }
        }

        public void SaveLogFile(XmlDocument document, string fileName)
        {
            SaveLogFile(document.OuterXml, fileName);
        }

        private void Write(string level, string message, Exception exception, Type type, string context, string functionName)
        {
            // The line holds a timestamp to the millisecond, the level, the managed thread id in
            // brackets, then type.function and the message. A null type leaves just ".function".
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{Thread.CurrentThread.ManagedThreadId}] {type?.FullName}.{functionName}: {message}";
            if (!string.IsNullOrEmpty(context))
            {
                line += " (" + context + ")";
            }
            if (exception != null)
            {
                // The exception's ToString adds its type, message and stack trace on the following
                // lines.
                line += Environment.NewLine + exception;
            }

            if (_logFileName == null)
            {
                Trace.WriteLine(line);
                return;
            }

            lock (_writeLock)
            {
                try
                {
                    // Each call opens the file, appends the line and closes the file again.
                    File.AppendAllText(Path.Combine(LogDirectory, _logFileName), line + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    // A failed append falls back to Trace and adds the append's own exception, so
                    // the line is still recorded.
                    Trace.WriteLine(line + Environment.NewLine + ex);
                }
            }
        }
    }
}
