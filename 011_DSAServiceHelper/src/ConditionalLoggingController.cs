using DSAUtility;

namespace DSAServiceHelper
{
    /// <summary>
    /// Helper for conditionally conducting logging.
    /// </summary>
    internal class ConditionalLoggingController
    {
        /// <summary>
        /// If logging should be suppressed.
        /// false == all logging happens </summary>
        public static bool DontLog { get; set; }

        /// <summary>
        /// Logs an information message conditionally on the <see cref="DontLog" />.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void TraceInformation(string message)
        {
            // DontLog is a static auto-property with no locking, so one write silences every
            // caller in the process, and a change made on another thread is not guaranteed to be
            // seen at once.
            if (DontLog)
            {
                return;
            }

            // The message is passed through unchanged; what happens on a null or empty message is
            // left to LoggingController.
            DsaUtility.Logging.TraceInformation(message, typeof(ConditionalLoggingController));
        }

        /// <summary>
        /// Logs a warning conditionally on the <see cref="DontLog" />.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void TraceWarning(string message)
        {
            if (DontLog)
            {
                return;
            }

            DsaUtility.Logging.TraceWarning(message, typeof(ConditionalLoggingController));
        }

        /// <summary>
        /// Logs an error conditionally on the <see cref="DontLog" />.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void TraceError(string message)
        {
            // Errors are suppressed too, so with DontLog set, failures leave no trace here.
            if (DontLog)
            {
                return;
            }

            DsaUtility.Logging.TraceError(message, typeof(ConditionalLoggingController));
        }
    }
}
