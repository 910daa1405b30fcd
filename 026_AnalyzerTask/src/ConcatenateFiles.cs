using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Intel.DCA.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// this class is used to concatenate analyzer results
    /// </summary>
    public class ConcatenateFiles
    {
        internal static readonly string FIND_TDT_V5_EXT = ".td5";
        internal static readonly string FIND_V8_EXT = ".V8";
        internal static readonly string LEGACY_TDX_PREFIX = "SURV8_";
        internal static readonly string WRITE_TDT_V5_EXT = ".tdt";
        internal static readonly string USERDATA_KEYWORD = "userdata";
        internal static readonly string ParameterInOutFilePrefix = "inoutfiles=";

        public class HeaderSave
        {
            public StreamWriter sw;
            public string header;
            public string dateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";
            /// <summary>
            /// Static, so switching to brief output affects every HeaderSave instance.
            /// </summary>
            public static bool brief = false;

            public HeaderSave(System.IO.StreamWriter __sw)
            {
                sw = __sw;
                header = "[HeaderV5]";
            }

            public string GetHeaderStr()
            {
                return header + (brief ? "" : ("SerialNum,Model,Component,IntervalStart,IntervalEnd"));
            }

            public void WriteHeaderStream(string component, AnalyzerTaskExecutionOptions options)
            {
                // Reset on every write, so a format changed on the instance only lasts until the
                // next header.
                dateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss"; //For regular version of the .tdt file.

                sw.WriteLine(GetHeaderStr());
                sw.WriteLine("{0},{1},{2},{3},{4}", options.SystemGuid, options.SystemModel,
                 component, options.LastAnalysisTime.ToString(dateTimeFormat), options.StartTime.ToString(dateTimeFormat));
            }
        }

        //Constructor
        public ConcatenateFiles(string paramString = null)
        {
            // Without an "inoutfiles=" parameter, InOutFileNames stays empty and Execute does
            // nothing.
            if (paramString == null) return;

            //Used to optionally specify a list of files to combine and how to handle userdata and uploading name.
            if (!paramString.StartsWith(ParameterInOutFilePrefix)) return;

            // Replace removes every occurrence of the prefix, not only the leading one.
            paramString = paramString.Replace(ParameterInOutFilePrefix, "");
            char[] splitter = new char[1] { ';' };

            //Strip off umbrella parameter names
            string[] inOutFiles = paramString.Split(splitter); //This param may have a list of param/values split by ';'.

            foreach (var item in inOutFiles)
            {
                if (String.IsNullOrEmpty(item) || String.IsNullOrWhiteSpace(item))
                    continue;

                splitter[0] = ',';
                string[] info = item.Split(splitter);

                // Entries with more than three fields are skipped. "userdata" alone, one field,
                // is skipped as well.
                if (info.Length == 0 || info.Length > 3)
                    continue;

                int userDataIdx = 0;
                int optUserDataFlag = 0; //this flag is turned on with "userdata" keyword

                //Just the comma separated params.
                string firstParam = info[userDataIdx].ToLower().Trim();

                if (firstParam.Equals(USERDATA_KEYWORD))
                {
                    optUserDataFlag = 1; //Becomes userdata type
                    userDataIdx += 1; //offset 1 for this keyword
                }

                if (userDataIdx >= info.Length)
                    continue;

                string inputToAdd = info[userDataIdx].ToLower().Trim();
                // With no output name, the upper-cased input is used, e.g. "userdata,spec" maps
                // spec to ("SPEC", 1).
                string uploadOutputToAdd = (userDataIdx + 1) == info.Length ? inputToAdd.ToUpper() : info[userDataIdx + 1].ToUpper().Trim();

                // Add throws on a duplicate input name, which aborts construction.
                InOutFileNames.Add(inputToAdd, new Tuple<string,int>(uploadOutputToAdd, optUserDataFlag));
            }
        }

        //Local class members.
        Dictionary<string, Tuple<string /*output file name*/, int /*opt parameter*/>> InOutFileNames
            = new Dictionary<string, Tuple<string, int>>();

        private Intel.DCA.Common.SvcLogger Logger;

        /// <param name="options">runner context</param>
        public void Execute(AnalyzerTaskExecutionOptions options)
        {
            if (options == null) return;

            this.Logger = options.Logger;

            //STEP 1:Concatenate all TDT prefix (or namefile) names w/underscores
            ConcatenateAllFiles(options);

            return;
        }

        //Concatenate Prefix Name For Files w/_ In Their Name
        private void ConcatenateAllFiles(AnalyzerTaskExecutionOptions options)
        {
            if (InOutFileNames.Count() == 0) return;

            List<Tuple<string, int>> wl = new List<Tuple<string, int>>();
            List<string> key = InOutFileNames.Keys.ToList();
            DirectoryInfo d = new DirectoryInfo(options.CollectorDataLocation);
            FileInfo[] Files = d.GetFiles();
            int uflag;

            foreach (FileInfo file in Files)
            {
                if (file.Name.Contains("_") && file.Name.StartsWith("V8"))
                {
                    uflag = 0;
                    // Prefix keeps everything up to and including the last underscore, e.g.
                    // "V8_Disk_001.V8" gives "v8_disk_".
                    string prefix = file.Name.Remove(file.Name.LastIndexOf("_") + 1).ToLower();

                    // d lists only CollectorDataLocation, so this matches only when both locations
                    // name the same folder.
                    if (file.DirectoryName == options.CollectorUserDataLocation)
                        uflag = 1;

                    // Keeps one entry per prefix and only for prefixes that contain a configured
                    // input name as a substring.
                    if (!wl.Any(wlItem => wlItem.Item1 == prefix) &&
                        key.Any(s => prefix.Contains(s.ToLower()))) //<-- added containment string checking, not file extension. 
                        wl.Add(Tuple.Create<string, int>(prefix, uflag));
                }
                else continue;
            }

            // Adds default data into the wl list if the InOutFilename is not in the list.
            foreach (var item in InOutFileNames)
            {
                // Every configured input name is processed even if no collected file matched it.
                if (!wl.Any(wlItem => wlItem.Item1 == item.Key.ToLower()))
                    wl.Add(Tuple.Create<string, int>(item.Key.ToLower(), item.Value.Item2));
            }

            // One timestamp is shared by all output names in this run, e.g. 20240102030405.
            string GranularDT = options.StartTime.ToString("yyyyMMddHHmmss");
            string uploadDirectory = options.UploadDataLocation;

            foreach (var w in wl)
            {
                string sourceDir = (w.Item2 == 0 ? options.CollectorDataLocation : options.CollectorUserDataLocation);
                // The configured output name of the input that the prefix contains (or is).
                string uploadOutput = InOutFileNames.First(item => w.Item1.Contains(item.Key)).Value.Item1;

                string destFile;
                string fileNameWithWildcard;

                if (!w.Item1.ToUpper().StartsWith("V8"))
                {
                    // Non-V8 groups become SURV8_<NAME><stamp>.tdt built from .td5 inputs; V8
                    // groups keep the .V8 extension and get no header.
                    destFile = LEGACY_TDX_PREFIX + uploadOutput + GranularDT + WRITE_TDT_V5_EXT;
                    fileNameWithWildcard = w.Item1 + "*" + FIND_TDT_V5_EXT; //Search the TD5 file containing "SPECIF-DL*"
                }
                else
                {
                    destFile = uploadOutput + GranularDT + FIND_V8_EXT;
                    fileNameWithWildcard = w.Item1 + "*" + FIND_V8_EXT;
                }

                // The merged file is written in the collector folder, then moved; it is not in the
                // source listing because GetFiles ran earlier.
                string tdtRE_File = Path.Combine(options.CollectorDataLocation, destFile);

                ConcatTdtsAndDeleteFiles(w.Item1, tdtRE_File, sourceDir, fileNameWithWildcard, options);
                MoveToUpload(tdtRE_File, destFile, uploadDirectory);
            }
        }

        private void ConcatTdtsAndDeleteFiles(string devCollected, string concatTo, string concatFromFolder,
                                                                 string fromFilenames, AnalyzerTaskExecutionOptions options)
        {
            ConcatTdtsAndOptionalDeleteFiles(devCollected, concatTo, concatFromFolder, fromFilenames, options, true);
        }

        //Deletes only if flag is given.
        private void ConcatTdtsAndOptionalDeleteFiles(string devCollected, string concatTo, string concatFromFolder,
                                                                 string fromFilenames, AnalyzerTaskExecutionOptions options, bool delete)
        {
            string lastfilename = "Unknown";
            try
            {
                DirectoryInfo concatFromDir = new DirectoryInfo(concatFromFolder);
                FileInfo[] fromFileList;

                // 
                // NOTE: IF NO FILES ARE AVAILABLE TO CONCATENATE DON'T CREATE THE RESULT FILE.  
                // AN EMPTY RESULT FILE INDICATES TO MEE WE RAN SUCCESSFULLY AND THE TOTAL TDT FILE COUNT FOR THE COMPONENT (E.G. SPECIAL.DLL) IS < 1
                //
                fromFileList = concatFromDir.GetFiles(fromFilenames);

                // No inputs means no output file, and MoveToUpload then skips the group.
                if (fromFileList.GetLength(0) < 1) return;

                // 
                // create FileStream with RWS access (create, if such file not exists)
                // 
                FileStream crf = new FileStream(concatTo, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                StreamWriter sw = new StreamWriter(crf, new UTF8Encoding());

                // Flushes every line, so content already written stays on disk if a later input
                // fails.
                sw.AutoFlush = true;

                //Append proper header only when not building a .v8 file
                if (!concatTo.ToLower().EndsWith(".v8"))
                {
                    sw.WriteLine("[VersionDate]");
                    sw.WriteLine("{0}", options.VersionDate);
                    var headerProcesser = new ConcatenateFiles.HeaderSave(sw);
                    headerProcesser.WriteHeaderStream(devCollected, options);
                }

                foreach (FileInfo fileInfo in fromFileList)
                {
                    lastfilename = fileInfo.Name;

                    StreamReader sr = fileInfo.OpenText();
                    if (sr != null)
                    {
                        while (!sr.EndOfStream) sw.WriteLine(sr.ReadLine());
                        sr.Close();
                    }
                }

                sw.Close();

                //Now, delete the files
                if (delete)
                {
                    // Inputs are deleted only after all were copied and the writer closed; an
                    // exception before here keeps them.
                    foreach (FileInfo fileInfo in fromFileList)
                    {
                        fileInfo.Delete();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception while concatenating tdt files. Src: <" +
                              lastfilename + ">; Dst:<" + concatTo + ">: " + e.Message);
            }
        }

        //Moves a concatenated TDT Summary file to the upload directory
        private void MoveToUpload(string srcFile, string desName, string uploadDir)
        {
            try
            {
                // Nothing to move when concatenation produced no file.
                if (!File.Exists(srcFile)) return;
                //Make sure the Upload Directory Exists
                DirectoryInfo uploadDirectory = new DirectoryInfo(uploadDir);
                if (!uploadDirectory.Exists) uploadDirectory.Create();

                // File.Move throws if the target already exists; that is logged and the merged
                // file stays in the collector folder.
                File.Move(srcFile, Path.Combine(uploadDir, desName));

            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception moving tdt Summary file: <" +
                              srcFile + "> to file: <" + desName + ">. Exception: <" + e.Message + ">.");
            }
        }

        //Deletes a list of files in a given directory (e.g. *_INTERVALS.TDT files)
        private void DeleteFiles(string deleteFromFolder, string deleteFilenames)
        {
            try
            {
                DirectoryInfo concatFromDir = new DirectoryInfo(deleteFromFolder);
                var fromFileList = concatFromDir.GetFiles(deleteFilenames);

                if (fromFileList.GetLength(0) < 1)
                    return; // no files to delete

                foreach (FileInfo fileInfo in fromFileList)
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception e)
                    {
                        // Only failures whose inner exception is not an IOException are logged;
                        // all are swallowed.
                        if (e.InnerException != null && e.InnerException.GetType() != typeof(IOException))
                            Logger.Log(SvcLogger.LogLevel.WARNING, "Warning: Exception while deleting extra tdt files:" + e.Message);

                        //Swallow the exception. We are trying to delete the file. If the file is locked, that could just mean it's already in use, which is exactly what we want.
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.WARNING, "Warning: Exception while finding files to delete: " + e.Message);
            }
        }
    }
}
