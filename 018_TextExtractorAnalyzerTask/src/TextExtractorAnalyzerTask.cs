/*
 * Runs a configured set of text-extraction jobs, each reading one local file and writing its
 * relevant lines to the collector data folder. Execute first reads a row header from the database
 * into V8Header. It then walks the file extractors in the policy. Each one either copies the file
 * whole or keeps the lines that match any whitelist regex. The kept lines go through
 * runBlacklistFilter and then to writeOutputFile, which puts V8Header first in a timestamped ".V8"
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Intel.DCA.Common;
using AnalyzerTask;

namespace TextExtractorAnalyzerTask
{
    public class TextExtractorAnalyzerTask : AnalyzerTask.AnalyzerTaskBase
    {
        public const string ID = "TextExtractorAnalyzerTask";
        internal static readonly string WRITE_V8_EXT = ".V8";
        internal static readonly string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss";
        public const string TEXT_EXTRACTOR_PREFIX = "V8TEXTEXTRACT";
        /// <summary>
        /// Files of exactly this many bytes pass the size check, and one byte more skips the
        /// extractor.
        /// </summary>
        private long MAX_TARGET_FILE_SIZE_BYTES = 2000000; //A little less than 2MB which is the max to be transmitted realtime. 
        /// <summary>
        /// Set once per run in Execute before the extractor loop, and read by writeOutputFile as
        /// the first line of every output file, so writeOutputFile depends on Execute having run
        /// first.
        /// </summary>
        private string V8Header = "";

        public TextExtractorAnalyzerTask(List<string> dependencies, string paramString = null)
            :base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            // The database is opened only to fetch the header and is closed again before any file
            // work starts.
            DBQueryEngine db = new DBQueryEngine();
            string dataSource = Path.Combine(options.CollectorDataLocation, options.IdcDatabaseFilename);
            db.InitDBConnection(dataSource, options.Logger);
            db.GetV8RowHeader(options.SystemGuid, out V8Header, (char)1);
            db.CloseDBConnection();
            // Start the task execution, including logging of begin entry.
            Logger.Log(SvcLogger.LogLevel.Info, "Text Extract ATL begin");


            // variables to hold information being read from configuration.
            singleFileExtractorConfig myCfg;
            PolicyContent policy = PolicyManager.Instance.GetPolicyContent(true);
            // pick each file object from the policy.
            textFileExtractorConfig extracorConfigs = policy.TextExtractConfig;

            // Each extractor has its own try/catch, so a failure such as a missing file is logged
            // and the loop moves on to the next entry.
            foreach (singleFileExtractorConfig singleExtractorConfig in extracorConfigs.fileExtractList)
            {
                try
                {
                    myCfg = singleExtractorConfig;
                    string description  = myCfg.description;
                    string searchPath   = myCfg.searchPath;
                    string searchPathRegexp = myCfg.searchPathRe;
                    string fileName     = myCfg.fileName;
                    string fileNameRegexp = myCfg.fileNameRe;
                    string fileEncoding = myCfg.encoding;
                    string onMultiFinds = myCfg.onMultiFinds;
                    string outputType   = myCfg.outputType;
                    string[] outputFiltering = myCfg.outputFiltering;
                    string[][] outputBlacklist = myCfg.outputBlacklist;
                    string outFileIdentifier = myCfg.fileIdentifier;
                    string[] whitelistFilter;
                    string resolvedSearchPath;
                    System.IO.FileInfo thisFile;
                    Regex re;
                    Encoding fileEncodingCode;
                    IEnumerable<string> lineIterator;


                    // Only "partial" is checked for missing filters here, but any outputType other
                    // than "whole_file" takes the filtering branch below.
                    if ((outputType == "partial") && (outputFiltering == null || (outputFiltering.Length <= 0)))
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.NA, " extExtract Config specifies partial extraction but  no output filter strings have been specified for TextExtractor with description: \"" + myCfg.description + "\"");
                        continue;
                    }


                    whitelistFilter = outputFiltering;

                    Logger.Log(SvcLogger.LogLevel.Info, "Trying to open " + fileEncoding + " file: " + fileName + " in location " + searchPath);
                    // Expands the two supported path tokens before the file path is built, since
                    // FileInfo and File.ReadLines take the path literally.
                    resolvedSearchPath = ResolveEnvVarsInPath(searchPath);

                    thisFile = new System.IO.FileInfo(Path.Combine(resolvedSearchPath, fileName));
                    // Reading Length on a missing file throws FileNotFoundException, which the
                    // outer catch logs as an extraction failure.
                    if (thisFile.Length > MAX_TARGET_FILE_SIZE_BYTES)
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.Error_TextExtract_Huge_File, " target file for extract " + Path.Combine(resolvedSearchPath, fileName) + " exeeds the max allowed file size of " + MAX_TARGET_FILE_SIZE_BYTES.ToString());
                        continue;
                    }
                    // Only the exact value "ASCII" selects ASCII, and any other value, including
                    // null, reads the file as UTF-8.
                    if (fileEncoding == "ASCII")
                        fileEncodingCode = Encoding.ASCII;
                    else
                        fileEncodingCode = Encoding.UTF8;

                    // File.ReadLines is lazy, so the file is opened only when the loop enumerates
                    // it, and read errors surface inside that loop. The whole_file branch never
                    // enumerates it.
                    lineIterator = File.ReadLines(Path.Combine(resolvedSearchPath, fileName), fileEncodingCode);
                    List<string> filteredContent = new List<string>();

                    if (outputType != "whole_file")
                    {
                        // every row that contains a match in the whitelistFilter will be output
                        // to the collector data dir.
                        foreach (string line in lineIterator)
                        {
                            // Patterns are regular expressions, not plain substrings, and a line
                            // is kept on its first match. For example, with filters
                            // ["error","warn"] the line "warning: disk" fails "error", matches
                            // "warn", and is added once. A line matching both patterns is still
                            // added only once because of the break.
                            foreach (string s in whitelistFilter)
                            {
                                re = new Regex(s);
                                if (re.IsMatch(line))
                                {
                                    //write to output file and break out to the outter loop. 
                                    filteredContent.Add(line);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // attempt to copy the raw result file with filename specified in the outFileIdentifier value.
                        try
                        {
                            // A whole-file copy keeps the configured identifier as its name,
                            // overwrites any earlier copy, and gets no header or ".V8" extension.
                            // filteredContent stays empty on this path, so neither the write step
                            // nor the zero-content message runs.
                            File.Copy(Path.Combine(resolvedSearchPath, fileName), Path.Combine(options.CollectorDataLocation, outFileIdentifier), true);
                        }
                        catch (Exception e)
                        {
                            LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Error_TextExtract_Huge_File, "Could not copy " + Path.Combine(options.CollectorDataLocation, outFileIdentifier + " to " + options.CollectorDataLocation));
                        }
                    }

                    if (filteredContent.Count > 0)
                    {
                        List<String> blackListFilteredContent = new List<string>();
                        if (singleExtractorConfig.outputBlacklist != null)
                        {
                            // Filtered lines that are still present keep their original order, and
                            // the privacy-filtered versions replace them.
                            blackListFilteredContent = runBlacklistFilter(filteredContent, singleExtractorConfig);
                        }
                        else
                        {
                            blackListFilteredContent = filteredContent;
                        }
                        //write out each row of the filteredContent to an output file with the given name in the outFileIdentifier string.
                        string fileOutput = String.Join(Environment.NewLine, blackListFilteredContent.ToArray());
                        writeOutputFile(outFileIdentifier, fileOutput, options);

                    }
                    else
                    {
                        if (outputType != "whole_file")
                        {
                            LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.NA, "After filtering, text extractor ATL has zero content from file " + Path.Combine(resolvedSearchPath, fileName));
                        }
                    }

                }
                catch (Exception e)
                {
                    Logger.Log(SvcLogger.LogLevel.Error, "Text Extraction failed: " + e.ToString());
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Error_TextExtract, "Text Extraction failed: " + e.ToString());
                }
            }
            Logger.Log(SvcLogger.LogLevel.Info, "Text Extract ATL End");
        }

        /// <summary>
        /// Passes each line through a PrivacyFilter built from the extractor's config and returns
        /// one output line per input line in the same order.
        /// </summary>
        private List<String> runBlacklistFilter(List<String> unfilteredLines, singleFileExtractorConfig myCfg)
        {
            PrivacyFilter privacyFilter = new PrivacyFilter(myCfg);
            List<String> postBlacklist = new List<String>();
            int lineCounter = 0;

            foreach (String unfilteredLine in unfilteredLines)
            {
                // filter this row. 
                String myFilteredLine = privacyFilter.FilterText(unfilteredLine);

                if (myFilteredLine != unfilteredLine)
                {
                        postBlacklist.Add(myFilteredLine);
                }
                else
                {
                        postBlacklist.Add(unfilteredLine);
                }
                lineCounter++;
            }
            return postBlacklist;
        }

        /// <summary>
        /// Replaces only the literal tokens "${ProgramFiles}" and "${SystemDrive}" with the current
        /// process's environment values. Other text is left as is.
        /// </summary>
        private string ResolveEnvVarsInPath(string searchPath)
        {
            string rtnString = searchPath.Replace("${ProgramFiles}", Environment.GetEnvironmentVariable("ProgramFiles"));
            rtnString = rtnString.Replace("${SystemDrive}", Environment.GetEnvironmentVariable("SystemDrive"));
            Logger.Log(SvcLogger.LogLevel.Info, "Text extractor resolved path " + searchPath + " as " + rtnString);
            return rtnString;
        }
        private void writeOutputFile(string outputFileName, string fileContents, AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {

            // The output name below uses the current local time, not options.StartTime.
            string currentTime = options.StartTime.ToString("yyyyMMddHHmmss");
            // For an identifier "cfg", the name becomes "CFG_" followed by a
            // year-month-day-hour-minute-second stamp. The hour has no zero padding, and the file
            // gets the ".V8" extension.
            string tempOutputFIleName = outputFileName.ToUpper() + "_" + string.Format("{0:yyyy-MM-dd-H-mm-ss}", DateTime.Now);
            string outputDataFileName = options.CollectorDataLocation + "\\" + tempOutputFIleName + WRITE_V8_EXT;

            StreamWriter writer = null;
            // An existing file with the same name is deleted first because FileMode.OpenOrCreate
            // does not truncate, so a longer old file would otherwise keep trailing bytes. If the
            // delete fails, nothing is written.
            if (File.Exists(outputDataFileName))
            {
                options.Logger.Log(SvcLogger.LogLevel.Info, "File already exists. Overwriting ");
                try
                {
                    File.Delete(outputDataFileName);
                }
                catch (Exception e)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Error, "couldnt delete existing data file" + e.ToString());
                    return;
                }
            }
            try
            {
                // new UTF8Encoding() writes no byte-order mark, so the file starts directly with
                // the header text.
                writer = new StreamWriter(new FileStream(outputDataFileName, System.IO.FileMode.OpenOrCreate, FileAccess.ReadWrite), new UTF8Encoding());
                writer.AutoFlush = true;
                StringBuilder sb = new StringBuilder();

                sb.Append(V8Header).Append(Environment.NewLine);
                sb.Append(fileContents);
                writer.Write(sb);
                writer.Close();
            }
            catch (Exception e)
            {
                LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.Error_TextExtract_Huge_File, e.ToString());
            }

            finally
            {
                // Closes the writer if the try block left before its own Close. A second Close on
                // an already closed writer has no effect.
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Reads the whole file with StreamReader's default encoding detection. It returns an empty
        /// string on any exception, so a caller cannot tell a failed read from an empty file.
        /// </summary>
        private string ReadInputFile(string filePath)
        {

            try
            {
                StreamReader reader = new StreamReader(filePath);
                string fileConts = reader.ReadToEnd();
                reader.Close();
                return fileConts;
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Info, " exception in readInputFile " + e.ToString());
                return "";
            }
        }
    }
}
