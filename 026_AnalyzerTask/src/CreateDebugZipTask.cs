/*
 * Gathers named debug files from several folders into a `DebugLogs` folder under the upload
 * location, then zips that folder there. The constructor reads the `debuglogfiles=` parameter into
 * a set of file names. `Execute` copies each name from five folders through `CommonHelper` and
 * then builds the archive. Any exception is logged with its stack trace and is not rethrown.
 */
using System;
using System.Collections.Generic;

using Intel.DCA.Common;
using System.Security.Cryptography;
using static Intel.DCA.Common.CommonHelper;


namespace AnalyzerTask
{
    public class CreateDebugZipTask : AnalyzerTaskBase
    {
        public const string ID = "CreateDebugZipTask";
        internal static readonly string RelativeDebugFolderName = "DebugLogs";
        internal static readonly string ParameterDebugFilePrefix = "debuglogfiles=";
        private SvcLogger Logger;
        /// <summary>
        /// A `HashSet`, so a name listed twice is copied only once. Comparison is case-sensitive,
        /// so names differing only in case are both kept.
        /// </summary>
        private HashSet<string> DebugFileSet = new HashSet<string>();

        public CreateDebugZipTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) 
        {
            if (paramString != null)
            {
                if (paramString.StartsWith(ParameterDebugFilePrefix))
                {
                    // Removes every occurrence of the prefix, then splits on `;`. Blank entries
                    // are dropped.
                    paramString = paramString.Replace(ParameterDebugFilePrefix, "");
                    string[] files = paramString.Split(';');
                    foreach (string file in files)
                    {
                        if (!(string.IsNullOrEmpty(file) || string.IsNullOrWhiteSpace(file)))
                        {
                            DebugFileSet.Add(file);
                        }
                    }
                }
           }
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            if (options == null)
            {
                return;
            }

            Logger = options.Logger;

            try
            {
                string archiveFolder = options.UploadDataLocation;
                string sourceFolder = options.CollectorDataLocation;
                string collectorInstallFolder = options.CollectorInstallLocation;

                // The staging folder sits inside the upload folder, which is also the first folder
                // searched. Paths are joined with `\`, in Windows form.
                string tempFolder = archiveFolder + "\\" + RelativeDebugFolderName;

                string systemFolder = Environment.SystemDirectory;
                string collector64Folder = options.CollectorInstallLocation + "\\x64";

                // Each name is looked up in the upload, collector data, collector install, Windows
                // system and collector `x64` folders, in that order, with the same target and the
                // same `true` argument.
                foreach (string file in DebugFileSet)
                {
                    CommonHelper.CopyFilesFromSourceToTarget(archiveFolder, tempFolder, file, true, Logger);
                    CommonHelper.CopyFilesFromSourceToTarget(sourceFolder, tempFolder, file, true, Logger);
                    CommonHelper.CopyFilesFromSourceToTarget(collectorInstallFolder, tempFolder, file, true, Logger);
                    CommonHelper.CopyFilesFromSourceToTarget(systemFolder, tempFolder, file, true, Logger);
                    CommonHelper.CopyFilesFromSourceToTarget(collector64Folder, tempFolder, file, true, Logger);
                }

                // create zip file
                string timeString = options.StartTime.ToString("yyyyMMddHHmmss");
                // The archive is named `DebugLogs_` + system GUID + `_` + the 14-digit start time
                // + `.zip`, and is written in the upload folder.
                string zipname = RelativeDebugFolderName + "_" + options.SystemGuid + "_" + timeString + ".zip";
                zipname = archiveFolder + "\\" + zipname;
                CommonHelper.CreateZipFile(tempFolder, zipname, Logger);
            }
            catch(Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Failed on CreateDebugZipTask with " + e.Message);
                Logger.Log(SvcLogger.LogLevel.ERROR, "Trace: " + e.StackTrace);
            }
        }

    }
}
