/*
 * Merges groups of collected data files into one output file per configured group, then moves each
 * output into the upload folder. The constructor parses the `inoutfiles=` parameter into
 * `InOutFileNames`. `Execute` stores the logger and calls `ConcatenateAllFiles`. For each entry,
 * `ConcatenateAllFiles` builds an output name and an input mask, then calls the
 * concatenate-and-delete step and then `MoveToUpload`. The same `Logger` field is used by every
 * catch block, so `Execute` must set it before either step runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using Intel.DCA.Common;
using System.Security.Cryptography;
using static Intel.DCA.Common.CommonHelper;


namespace AnalyzerTask
{
    public class ConcatenateFilesTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Identifier passed to the base class for this task.
        /// </summary>
        public const string ID = "ConcatenateFilesTask";
        /// <summary>
        /// `.td5` inputs are merged into a `.tdt` output with the `SURV8_` prefix, while `.V8`
        /// inputs keep the `.V8` extension for both input and output.
        /// </summary>
        internal static readonly string
            FIND_TDT_V5_EXT = ".td5",
            FIND_V8_EXT = ".V8",
            LEGACY_TDX_PREFIX = "SURV8_",
            WRITE_TDT_V5_EXT = ".tdt",
            USERDATA_KEYWORD = "userdata";

        internal static readonly string ParameterInOutFilePrefix = "inoutfiles=";

        private SvcLogger Logger;
        /// <summary>
        /// Maps a lower-cased input name prefix to a pair: the upper-cased output name and a flag.
        /// The flag is 1 when the files are read from the user-data folder and 0 when they come
        /// from the collector data folder.
        /// </summary>
        private Dictionary<string, Tuple<string, int>> InOutFileNames = new Dictionary<string, Tuple<string, int>>();
  
        public ConcatenateFilesTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) 
        {
            if (paramString != null)
            {
                if (paramString.StartsWith(ParameterInOutFilePrefix))
                {
                    // `Replace` removes every occurrence of the prefix, not only the leading one,
                    // leaving a `;`-separated list of entries.
                    paramString = paramString.Replace(ParameterInOutFilePrefix, "");
                    string[] files = paramString.Split(';');

                    foreach (string file in files)
                    {
                        // Blank or whitespace-only entries, such as the empty one after a trailing
                        // `;`, are skipped.
                        if (!(string.IsNullOrEmpty(file) || string.IsNullOrWhiteSpace(file)))
                        {
                            string[] fileParameters = file.Split(',');
                            // An entry has at most three comma-separated fields: an optional
                            // `userdata` keyword, an input prefix, and an optional output name.
                            if ((fileParameters.Length > 0) && (fileParameters.Length <= 3))
                            {
                                int iter = 0;
                                int userdatabit = 0;
                                string firstparam = fileParameters[iter].ToLower().Trim();
                                // A leading `userdata` field sets the folder flag and shifts the
                                // remaining fields by one.
                                if (firstparam.Equals(USERDATA_KEYWORD))
                                {
                                    userdatabit = 1;
                                    iter = iter + 1;
                                }

                                string key = fileParameters[iter].ToLower().Trim();
                                // When no output name follows the input prefix, the prefix itself
                                // is used in upper case. For example, `userdata,abc,Foo;xyz` gives
                                // `abc` → (`FOO`, 1) and `xyz` → (`XYZ`, 0).
                                string value = ((iter + 1) == fileParameters.Length ? key : fileParameters[iter + 1]).ToUpper().Trim();
                                // `Dictionary.Add` throws on a repeated key, so the same input
                                // prefix given twice makes the constructor throw.
                                InOutFileNames.Add(key, new Tuple<string, int>(value, userdatabit));

                            }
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

            ConcatenateAllFiles(options);

        }

        private void ConcatenateAllFiles(AnalyzerTaskExecutionOptions options)
        {
            // With no parsed entries, nothing is written or moved.
            if (InOutFileNames.Count() == 0) return;

            // The 14-digit timestamp from the run's start time goes into every output name, so
            // runs that start at different seconds produce different files.
            string timeString = options.StartTime.ToString("yyyyMMddHHmmss");
            string uploadlocation = options.UploadDataLocation;

            string fileOut;
            string fileInMask;
            string fileInDir;

            foreach (KeyValuePair<string,Tuple<string,int>> keyValue in InOutFileNames)
            {
                // An output name starting with `V8` selects the `.V8` branch. For example, key
                // `abc` with value `ABC` gives output `SURV8_ABC` + timestamp + `.tdt` and mask
                // `abc*.td5`.
                if (!keyValue.Value.Item1.ToUpper().StartsWith("V8"))
                {
                    fileOut = LEGACY_TDX_PREFIX + keyValue.Value.Item1.ToString() + timeString + WRITE_TDT_V5_EXT;
                    fileInMask = keyValue.Key + "*" + FIND_TDT_V5_EXT;
                }
                else
                {
                    fileOut = keyValue.Value.Item1.ToString() + timeString + FIND_V8_EXT;
                    fileInMask = keyValue.Key + "*" + FIND_V8_EXT;
                }

                // The merged file is first written in the collector data folder, and only
                // afterwards moved to the upload folder.
                var concatTo = Path.Combine(options.CollectorDataLocation, fileOut);
                var concatFromFolder = (keyValue.Value.Item2 == 0 ? options.CollectorDataLocation : options.CollectorUserDataLocation);


                ConcatTdtsAndDeleteFiles(keyValue.Value.Item1, concatTo, concatFromFolder, fileInMask, options);
                // If no input matched, no output was created, and `MoveToUpload` returns without
                // doing anything.
                MoveToUpload(concatTo, fileOut, uploadlocation);
            }

        }


        private void ConcatTdtsAndDeleteFiles(string devCollected, string concatTo, string concatFromFolder, string fromFilenames, AnalyzerTaskExecutionOptions options)
        {
            ConcatTdtsAndOptionalDeleteFiles(devCollected, concatTo, concatFromFolder, fromFilenames, options, true);

        }

        /// <summary>
        /// Writes the two-line `[HeaderV5]` block that starts each `.tdt` output: a column-name
        /// line, then one line of values.
        /// </summary>
        public class HeaderSave
        {
            public HeaderSave(StreamWriter __sw)
            {
                sw = __sw;
                header = "[HeaderV5]";
            }
            public StreamWriter sw;
            public string header;
            /// <summary>
            /// The backslashes make `/` and `:` literal, so the dates keep this exact layout
            /// whatever the current culture's separators are.
            /// </summary>
            public string dateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";
            /// <summary>
            /// Static, so setting it affects every instance. When true, the first header line is
            /// only `[HeaderV5]`, without the column names.
            /// </summary>
            public static bool brief = false;
            public string GetHeaderStr()
            {
                return header + (brief ? "" :
                    "SerialNum,Model,Component,IntervalStart,IntervalEnd");
            }
            public void WriteHeaderStream(string component, AnalyzerTaskExecutionOptions options)
            {
                dateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";
                sw.WriteLine(GetHeaderStr());
                // The values are system GUID, model, component (the output name), last analysis
                // time and this run's start time, in the same order as the column names.
                sw.WriteLine("{0},{1},{2},{3},{4}", options.SystemGuid, options.SystemModel,
                    component, options.LastAnalysisTime.ToString(dateTimeFormat),
                    options.StartTime.ToString(dateTimeFormat));
            }

        }

        private void ConcatTdtsAndOptionalDeleteFiles(string devCollected, string concatTo, string concatFromFolder, string fromFilenames, AnalyzerTaskExecutionOptions options, bool delete)
        {
            // Holds the name of the input being read, for the error log. It stays `Unknown` if the
            // failure happens before any input is opened.
            var concatFrom = "Unknown";

            try
            {
                DirectoryInfo fromdi = new DirectoryInfo(concatFromFolder);
                // The mask matches names in any case and in name order, as on Windows: the masks are
                // lower-cased while the collected files have upper-case names.
                var mask = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(fromFilenames).Replace(@"\*", ".*") + "$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Matching inputs are sorted by name, which fixes the order of their content in
                // the output.
                FileInfo[] getFromTdt = fromdi.GetFiles().Where(f => mask.IsMatch(f.Name)).OrderBy(f => f.Name).ToArray();
                // An empty match returns before the output file is created.
                if (getFromTdt.GetLength(0) < 1) return; 

                // `AutoFlush` pushes every written line through to the file stream.
                StreamWriter sw = new StreamWriter(new FileStream(concatTo, FileMode.OpenOrCreate,FileAccess.ReadWrite), new UTF8Encoding());
                sw.AutoFlush = true;

                // Only non-`.v8` outputs get the `[VersionDate]` block and the header. `.V8`
                // outputs contain only the input lines.
                if (!concatTo.ToLower().EndsWith(".v8"))
                {
                    sw.WriteLine("[VersionDate]");
                    sw.WriteLine("{0}", options.VersionDate);
                    var tempHeader = new HeaderSave(sw);
                    tempHeader.WriteHeaderStream(devCollected, options);
                }

                // Each input is copied line by line. Every line, including the last, is written
                // with a line ending.
                foreach (var fileFrom in getFromTdt)
                {
                    concatFrom = fileFrom.Name;
                    var srStream = fileFrom.OpenText();
                    if (srStream != null)
                    {
                        while (!srStream.EndOfStream)
                            sw.WriteLine(srStream.ReadLine());
                        srStream.Close();
                    }
                }

                sw.Close();
                // Inputs are deleted only after every one has been copied and the writer closed.
                // An exception before this point leaves all inputs in place.
                if (delete)
                {
                    foreach (var fileFrom in getFromTdt)
                        fileFrom.Delete();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with the current input and the output path, and is not
                // rethrown, so the next group still runs.
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception while concatenating tdt files. Src: <" + concatFrom + ">; Dst:<" + concatTo + ">: " + ex.Message);
            }
        }


        private void MoveToUpload(string srcFile, string desName, string uploadDir)
        {
            try
            {
                // A missing source, which happens when no inputs matched, is not an error.
                if (!File.Exists(srcFile)) return;
                DirectoryInfo uploaddi = new DirectoryInfo(uploadDir);
                if (!uploaddi.Exists)
                    uploaddi.Create();
                // `File.Move` throws if the destination already exists. That case, like any other
                // failure here, is logged and not rethrown.
                File.Move(srcFile, Path.Combine(uploadDir, desName));
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception moving tdt Summary file: <" + srcFile + "> to file: <" + desName + ">. Exception: <" + ex.Message + ">.");
            }
        }

        /// <summary>
        /// Deletes every file matching a `GetFiles` search pattern in a folder. A failure on one
        /// file does not stop the others.
        /// </summary>
        private void DeleteFiles(string deleteFromFolder, string deleteFilenames)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(deleteFromFolder);
                FileInfo[] getFromFiles = di.GetFiles(deleteFilenames);
                if (getFromFiles.GetLength(0) < 1) return;
                foreach(var deleteFile in getFromFiles)
                {
                    try
                    {
                        deleteFile.Delete();
                    }
                    catch(Exception ex)
                    {
                        // A per-file failure is logged only when it has an inner exception that is
                        // not an `IOException`. Other per-file failures are ignored.
                        if(ex.InnerException != null && ex.InnerException.GetType() != typeof(IOException))
                            Logger.Log(SvcLogger.LogLevel.WARNING, "Warning: Exception while deleting extra tdt files:" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.WARNING, "Warning: Exception while finding files to delete: " + ex.Message);
            }
        }


    }

}
