/*
 * Computes, for each active foreground window row, what fraction of the desktop area the window
 * covers, and writes the resulting table to a results log. Execute opens a database connection and
 * fetches the rows through the shared AnalyzerHelper instance. It adds a DesktopRatio column,
 * drops the raw size columns it no longer needs, and logs the table with the system's V8 row
 * header. Failures are logged, not rethrown, and the connection is closed in every case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AnalyzerTask;
using Intel.DCA.Common;

namespace PelmeTec
{
    public class RensaVo : AnalyzerTaskBase
    {
        public const string ID = "RensaVo";

        public RensaVo(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can close the connection even when a
            // later step throws.
            DBQueryEngine dbEngine = null;
            try
            {
                dbEngine = new DBQueryEngine();
                dbEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                AnalyzerHelper helper = null;

                helper = AnalyzerHelper.Instance;
                DataTable activeTable = helper.GetActiveForegroundProcess(DateTime.MinValue, options.IdcDatabaseFilename, options.Logger);

				activeTable.Columns.Add("DesktopRatio", typeof(double));
				foreach (DataRow fgRow in activeTable.Rows)
				{
                    // Convert.ToUInt64 throws on a DBNull or non-numeric cell, which ends the
                    // whole task in the catch below.
                    ulong desktopSize = Convert.ToUInt64(fgRow["DesktopSurfacePixel"]); //desktop_width x desktop_height
                    ulong foregroundSize = Convert.ToUInt64(fgRow["WindowPixelSize"]); //window_width x window_height
					
					// Ratio is rounded to three decimals, e.g. 921600 window pixels over 2073600
					// desktop pixels gives 444.44 then 444, so 0.444.
					if (desktopSize != 0)
                    {
                        if (desktopSize != 0)
                            fgRow["DesktopRatio"] = Math.Round(foregroundSize * 1000.0 / desktopSize) / 1000.0;
                        else
                        {
                            if (foregroundSize != 0)
                                fgRow["DesktopRatio"] = -1;
                            else
                                fgRow["DesktopRatio"] = 0;
                        }
                    }
                    else
                    {
                        // With no desktop size, -1 marks a window that has a size, and 0 means
                        // both are zero.
                        if (foregroundSize != 0)
                            fgRow["DesktopRatio"] = -1;
                        else
                            fgRow["DesktopRatio"] = 0;
                    }
				}//end of foreach
				
				// Removed only after the loop, because the loop reads these columns; Remove throws
				// if a column is absent.
				activeTable.Columns.Remove("DesktopSurfacePixel");
				activeTable.Columns.Remove("WindowPixelSize");
				activeTable.Columns.Remove("DisplayPixelSize");
				activeTable.Columns.Remove("Window_width");
				activeTable.Columns.Remove("Window_height");

                string v8RowHeader = null;
                dbEngine.GetV8RowHeader(options.SystemGuid, out v8RowHeader);
                LogQueryResultsConfig config = new LogQueryResultsConfig();
                config.Prefix = v8RowHeader;
                config.DirectoryPath = options.CollectorDataLocation;
                config.FilenamePrefix = "V8_2_Frgnd";
                dbEngine.logDataTableResults(config, activeTable);
            }
            catch (Exception e)
            {
                // The exception is only logged, so the caller sees no failure and no output file
                // is written.
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.UnExpectedError,
                    "Exception while running New Foreground analyzer task: " + e.ToString(), "V8Network_Consumption");
            }
            finally
            {
                if (dbEngine != null)
                {
                    dbEngine.CloseDBConnection();
                }
            }
        }
    }
}
