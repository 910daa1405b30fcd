namespace Analyzer
{
    /// <summary>
    /// Names and markers of the DPTF and HOTPROCESS files, which IncorporateSampleFile writes into
    /// the data folder from the .da5 samples: DPTF_&lt;guid&gt;_&lt;day&gt;.csv holds the string
    /// samples of the DPTF inputs, HOTPROCESS_&lt;guid&gt;_&lt;day&gt;.csv one row of the six
    /// hottest processes per sample.
    /// </summary>
    internal static class dptf_hotprocess_constants
    {
        internal const string DPTF_FILE_BASE_NAME_STRING = "DPTF_";
        internal const string HOTPROCESS_FILE_BASE_NAME_STRING = "HOTPROCESS_";
        internal const string DPTF_FILE_EXTENSION_STRING = ".csv";
        internal const string HOTPROCESS_FILE_EXTENSION_STRING = ".csv";
        /// <summary>
        /// One file per day: the files of a later analysis on the same day are appended to.
        /// </summary>
        internal const string DPTF_HOTPROCESS_FILE_NAME_TIMESTAMP_FORMAT_STRING = "yyyyMMdd";
        internal const string DPTF_HEADER_TIME_STAMP_STRING = "Time Stamp";
        internal const string DPTF_FILE_HEADER_STRING = DPTF_HEADER_TIME_STAMP_STRING + ", Input Name, Value";
        /// <summary>
        /// Counter paths of the DPTF inputs start with this.
        /// </summary>
        internal const string DPTF_INPUT_NAME_PREFIX_STRING = "DPTF";
        /// <summary>
        /// A process id of -1, as the collector stores it in an unsigned 64-bit sample.
        /// </summary>
        internal const ulong DPTF_HOTPROCESS_NEGATIVE_ONE_AS_ULL = ulong.MaxValue;
        internal const string DPTF_HOTPROCESS_NEGATIVE_ONE_AS_ULL_STRING = "-1";
        /// <summary>
        /// Stands for the machine GUID in the file names when there is none.
        /// </summary>
        internal const string DPTF_HOTPROCESS_NULL_GUID_STRING = "00000000000000000000000000000000";
    }

    /// <summary>
    /// The six processes of the HOTPROCESS row being built; hot_process_index is the one whose
    /// counters come next.
    /// </summary>
    internal static class dptf_hotprocess_globals
    {
        internal static int hot_process_index;
        internal static string[] process_blob_type_flag = new string[6];
        internal static string[] process_name = new string[6];
        internal static string[] process_pid = new string[6];
        internal static string[] process_io_read_stats = new string[6];
        internal static string[] process_io_write_stats = new string[6];
        internal static string[] process_io_other_stats = new string[6];
        internal static string[] process_proc_kernel_stats = new string[6];
        internal static string[] process_proc_user_stats = new string[6];
        internal static string[] process_proc_page_fault_stats = new string[6];
        internal static string[] process_proc_hard_pf_stats = new string[6];
        internal static string[] process_disk_io_read_stats = new string[6];
        internal static string[] process_disk_io_write_stats = new string[6];
        internal static string[] process_tcpip_send_stats = new string[6];
        internal static string[] process_tcpip_receive_stats = new string[6];
        internal static string[] process_udpip_send_stats = new string[6];
        internal static string[] process_udpip_receive_stats = new string[6];
        internal static string[] process_proc_work_set_size_stats = new string[6];
        internal static string[] process_proc_peak_work_set_size_stats = new string[6];
    }
}
