using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;

using Intel.DCA.Common;
using AnalyzerTask;
using Intel.DCA.DBAccessLayer.DbMainContext;

namespace Intel.DCA.DBAccessLayer
{
    #region DCADBHelper Class
    /// <summary>
    /// Opens the collector database for the analyzer tasks and names their report files. The database,
    /// GUID, output folder and logger are those of the run's options, which the task host hands on in
    /// Options before the tasks run.
    /// </summary>
    public static class DCADBHelper
    {
        // Field separator of report rows
        public static readonly string Delimeter = '\u0001'.ToString();

        public static AnalyzerTaskExecutionOptions Options { get; set; }

        public static SvcLogger Logger
        {
            get { return Options.Logger; }
        }

        public static string DCAGuid
        {
            get { return Options.SystemGuid; }
        }

        /// <summary>
        /// A data context over the collector database (Options.IdcDatabaseFilename); the caller disposes it.
        /// </summary>
        public static DCADataContext GetDCADataContext(bool readOnly)
        {
            DbConnectionStringBuilder connection = new DbConnectionStringBuilder();
            connection["Data Source"] = Options.IdcDatabaseFilename;
            connection["Read Only"] = readOnly;
            return new DCADataContext(connection.ConnectionString);
        }

        /// <summary>
        /// The names (INPUT_DESCRIPTION) of the inputs that the input library of this name provides.
        /// </summary>
        public static IQueryable<string> GetInputNameIDsByInputLibraryName(DCADataContext db, string inputLibraryName)
        {
            return from l in db.INPUT_LIBRARIES
                   join i in db.INPUTS on new { ID = (int?)l.ID_INPUT_LIBRARY, l.SESSION_ID } equals new { ID = i.ID_INPUT_LIBRARY, i.SESSION_ID }
                   where l.NAME == inputLibraryName
                   select i.INPUT_DESCRIPTION;
        }

        /// <summary>
        /// The full path of a new report file: PREFIX_yyyy-MM-dd-H-mm-ss.V8 in the collector data folder, the
        /// form that ConcatenateFilesTask merges.
        /// </summary>
        public static string GetReportFileName(string filePrefix)
        {
            return Path.Combine(Options.CollectorDataLocation,
                                filePrefix.ToUpper() + "_" + DateTime.Now.ToString("yyyy-MM-dd-H-mm-ss", CultureInfo.InvariantCulture) + ".V8");
        }
    }
    #endregion
}
