using System;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// Names the report files of one analysis of a data folder, and the folders and masks of the
    /// collector's files.
    /// </summary>
    internal class DtScpWifiConfigSetup
    {
        /// <summary>
        /// Below the data folder: the reports for upload, and the files of the users' collectors.
        /// </summary>
        internal const string UPLOAD_DIR = @"\UpldReports";
        internal const string USERLOGS_DIR = @"\userlogs";

        /// <summary>
        /// The collector's summary files, which it writes when asked to summarize.
        /// </summary>
        internal const string FIND_WIFI_FILES = "*wifi*.td5";
        internal const string FIND_BATT_FILES = "*batt*.td5";
        internal const string FIND_THERM_FILES = "*therm*.td5";
        internal const string FIND_FGND_FILES = "fgnd*.td5";
        internal const string FIND_DISKTRACE_FILES = "*disktrace*.td5";
        internal const string FIND_DEVICEUSE_FILES = "*deviceuse*.td5";
        internal const string FIND_PROCESS_V6_FILES = "*.da5";
        internal const string FIND_QNR_FILES = "*qnr*.td5";

        /// <summary>
        /// Report names are the kind, FileBaseName and the time of the analysis, e.g.
        /// SCPSTATES20240304120000.TDT.
        /// </summary>
        internal DtScpWifiConfigSetup(string dir, Interval.dtConfigInfo cfg)
        {
            string suffix = cfg.FileBaseName + DateTime.Now.ToString("yyyyMMddHHmmss");
            cfg.DirName = dir;
            cfg.SCPStatesFileName = "SCPSTATES" + suffix + ".TDT";
            cfg.WifiFileName = "WIFI" + suffix + ".TDT";
            cfg.DtreeReptFileName = "DT" + suffix + ".xml";
            cfg.UserReptFileName = "UR" + suffix + ".xml";
            cfg.FindWifiFiles = FIND_WIFI_FILES;
            cfg.FindBattFiles = FIND_BATT_FILES;
            cfg.FindThermFiles = FIND_THERM_FILES;
            cfg.FindFgndFiles = FIND_FGND_FILES;
        }

        /// <summary>
        /// The full name of fileName in the upload folder of the data folder dir, which is created
        /// when missing.
        /// </summary>
        internal static string UploadPath(string dir, string fileName)
        {
            Directory.CreateDirectory(dir + UPLOAD_DIR);
            return dir + UPLOAD_DIR + @"\" + fileName;
        }
    }
}
