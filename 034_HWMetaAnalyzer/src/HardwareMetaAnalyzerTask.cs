/*
 * Turns hardware metrics that the HWIL input library stored in the IDC database into output files
 * in the V8 format. HWMetaAnalyzerTask.Execute creates four analyzers and runs them in a fixed
 * order. They produce daily maxima of HW_META values, a package power histogram scaled by base
 * TDP, histograms of core, GPU and temperature metrics with an hourly platform power summary, and
 * daily stats for the remaining HW metrics. Each analyzer opens its own DBQueryEngine connection
 * and sets the system's V8 row header as the output prefix. Each writes under
 * options.CollectorDataLocation and closes its connection in a finally block. Errors in each
 * analyzer's database work are caught and logged through the owning task.
 */
namespace HWMetaAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Intel.DCA.Common;
    using static Intel.DCA.Common.SvcLogger;

    /// <summary>
    /// ATL task to analyze data from HW_META IDT collector
    /// </summary>
    public class HWMetaAnalyzerTask : AnalyzerTask.AnalyzerTaskBase
    {
        /// <summary>
        /// Filename prefixes handed to the analyzers; each analyzer's output file is named from the
        /// prefix it receives.
        /// </summary>
        private const string V8_HW_META = "V8HWMETA";
        private const string V8_HW_PKG_RAP = "V8PKGRAP";
        private const string V8_HW_METRIC_HISTO = "V8HWMETRICHISTO";
        private const string V8_HW_METRIC_STATS = "V8HWMETRICSTATS";
        /// <summary>
        /// Task identifier passed to the base class; the log calls in this file pass the same text
        /// as a literal.
        /// </summary>
        private const string ID = "HWMETRICSATL";
        private const string V8_HW_PKG_RAP_HOURLY = "V8_1_PKGRAP_HRLY";

        /// <summary>
        /// HWMeta entry point
        /// </summary>
        /// <param name="dependencies">Constraining value</param>
        /// <param name="paramString">Constraining value</param>
        public HWMetaAnalyzerTask(List<String> dependencies, string paramString = null)
            : base(ID, dependencies, paramString){}

        /// <summary>
        /// Execute method to be used by AtlManager
        /// </summary>
        /// <param name="options">Parameters passed in from the ATL Manager.</param>
        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            // The four analyzers run one after another. Each catches failures in its own database
            // work, so a failing analyzer is logged and the next one still runs. This outer catch
            // logs anything that escapes, such as a failure while building the metric list in
            // HWMeta_HWMetricStats.
            try
            {
                HWMeta_HWMeta HWMeta_Task = new HWMeta_HWMeta();
                HWMeta_PkgRAP PkgRAP_Task = new HWMeta_PkgRAP();
                HWMeta_HWMetricHisto HWMetricHisto_Task = new HWMeta_HWMetricHisto();
                HWMeta_HWMetricStats HWMetricStats_Task = new HWMeta_HWMetricStats();

                // No analyzer reads another's output. They share only the options and the output
                // directory, and each writes under its own prefix.
                HWMeta_Task.Analyze(options, this, HWMetaAnalyzerTask.V8_HW_META);
                PkgRAP_Task.Analyze(options, this, HWMetaAnalyzerTask.V8_HW_PKG_RAP);
                HWMetricHisto_Task.Analyze(options, this, HWMetaAnalyzerTask.V8_HW_METRIC_HISTO);
                HWMetricStats_Task.Analyze(options, this, HWMetaAnalyzerTask.V8_HW_METRIC_STATS);
            }
            catch (Exception exc)
            {
                // Reported twice: a short message goes to the ATL log, and the full exception text
                // with its stack trace goes to the options logger.
                LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE, "Exception while running HW Metrics analyzer task: " + exc.Message, "HWMETRICSATL");
                options.Logger.Log(LogLevel.ERROR, "Exception while running HWMetrics " + exc.ToString());
            }
        }

        public void V8HWMetricStats_Task(AnalyzerTask.AnalyzerTaskExecutionOptions options, string V8Header)
        {

        }
    }

    /// <summary>
    /// Writes the daily maximum of every HW_META input recorded by the HWIL library.
    /// </summary>
    public class HWMeta_HWMeta
    {
        /// <summary>
        /// Log the daily maximum of each HW meta metric
        /// </summary>
        /// <param name="options">ATL parameters</param>
        /// <param name="task">task running this analysis</param>
        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, HWMetaAnalyzerTask task, string FilePrefix)
        {
            // Joins inputs to their double-valued samples and to the input library on both the
            // input id and SESSION_ID, so rows from different sessions never pair up. It keeps
            // HW_META:: descriptions from HWIL and returns one row per calendar day and
            // description holding the largest value. For example, samples of 3.0 and 5.5 on the
            // same day give 5.5.
            string HWMeta_Metadata_SQL = "   SELECT date(D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION,MAX(D.VALUE)   FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D \r\n                                                ON I.ID_INPUT = D.ID_INPUT AND  I.SESSION_ID = D.SESSION_ID \r\n                                                INNER JOIN input_libraries L  ON I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID\r\n                                            WHERE I.input_description LIKE('HW_META::%') and L.NAME='HWIL'  GROUP BY date(D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION ";

            DBQueryEngine engine = new DBQueryEngine();
            try
            {
                // The connection must be open before the header and query calls; the finally block
                // runs CloseDBConnection whether or not any step here fails.
                engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                //Get the the header info
                string header;
                // The V8 row header for this system becomes the Prefix of the logged results.
                engine.GetV8RowHeader(options.SystemGuid, out header);

                //Logging the results
                LogQueryResultsConfig lqr_Config = new LogQueryResultsConfig();
                lqr_Config.Prefix = header;
                lqr_Config.DirectoryPath = options.CollectorDataLocation;
                lqr_Config.FilenamePrefix = FilePrefix;
                lqr_Config.Query = HWMeta_Metadata_SQL;
                // Runs the query and writes its rows to a file under the collector data location
                // named from FilePrefix.
                engine.LogQueryResults(lqr_Config);
            }
            catch (Exception exc)
            {
                task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE, "Exception while running HWMetrics_Metadata analyzer task: " + exc.Message, "HWMETRICSATL");
                options.Logger.Log(LogLevel.ERROR, "Exception while running HWMetricsMeta " + exc.ToString());
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }

    }

    /// <summary>
    /// Builds several histograms, merges them into one table and writes that table as one output,
    /// then writes an hourly summary of platform power to a second file.
    /// </summary>
    class HWMeta_HWMetricHisto
    {
        /// <summary>
        /// Create a histogram of the HW normalized
        /// </summary>
        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, HWMetaAnalyzerTask task, string FilePrefix)
        {
            DBQueryEngine engine = new DBQueryEngine();
            // Collects every non-empty result. A result with no rows is skipped with a warning, so
            // the other histograms can still be written.
            DataTable mergeHistoTables = new DataTable();
            try
            {
                engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                //Get the the header info
                string header;
                engine.GetV8RowHeader(options.SystemGuid, out header);

                //Define Histogram configuration for Core C0
                uint numBins = 10;
                // Ten bins over 0–100 percent: with binSize = 100 / 10, the loop fills HistBins
                // with 0, 10, 20, ..., 90.
                HistogramStats C0_Histogram = new HistogramStats(numBins);
                C0_Histogram.HistogramMax = 100;
                C0_Histogram.HistogramMin = 0;
                C0_Histogram.MetricName = "HW::CORE:C0:PERCENT:";

                double binSize = C0_Histogram.HistogramMax / numBins;
                for (int i = 0; i < (long)numBins; ++i)
                {
                    C0_Histogram.HistBins[i] = i * binSize;
                }

                // Generate the Histogram (C0 uses HW::CORE:C0:PERCENT metric)
                DataTable resultTable = engine.RetrieveHistogram(C0_Histogram);
                if ((resultTable != null) && (resultTable.Rows.Count > 0))
                {
                    mergeHistoTables.Merge(resultTable);
                }
                else
                {
                    // A warning, not an error: the remaining histograms are still built.
                    task.LogAtlMessage(LogLevel.WARNING, AtlErrorCodes.SOFTWARE_OUTPUT, "No metrics found to merge from C0hist table", "HWMETRICSATL");
                }

                //TJ METRIC = Tj Max
                string tjMetric = "HW_META:::TJ_MAX::";
                // The temperature histogram range comes from the system's TJ_MAX value; a value of
                // 0 or below skips this histogram.
                double tjMax = engine.GetMetricValue(tjMetric);
                if (tjMax > 0)
                {
                    //Define Histogram structure to generate histrogram
                    uint numBins1 = 10;
                    HistogramStats tMax_Histogram = new HistogramStats(numBins1);
                    tMax_Histogram.HistogramMax = tjMax;
                    tMax_Histogram.HistogramMin = 0;
                    tMax_Histogram.MetricName = "HW::CORE:TEMPERATURE:CENTIGRADE:";
                    // Bins span 0 to tjMax in ten equal steps. For example, tjMax 100 gives starts
                    // 0, 10, ..., 90, and tjMax 105 gives 0, 10.5, ..., 94.5.
                    double binSizeTemp = tjMax / numBins1;
                    for (int i = 0; i < (long)numBins1; ++i)
                    {
                        tMax_Histogram.HistBins[i] = i * binSizeTemp;
                    }

                    // Generate the Histogram tMax_Histogram Metric Name: HW::CORE:TEMPERATURE:CENTIGRADE:
                    DataTable resultTable1 = engine.RetrieveHistogram(tMax_Histogram);
                    if ((resultTable1 != null) && (resultTable1.Rows.Count > 0))
                    {
                        mergeHistoTables.Merge(resultTable1);
                    }
                    else
                    {
                        task.LogAtlMessage(LogLevel.WARNING, AtlErrorCodes.SOFTWARE_OUTPUT, "No " + tMax_Histogram.MetricName + "  metrics found to merge from TempHist table", "HWMETRICSATL");
                    }
                }
                else
                {
                    task.LogAtlMessage(LogLevel.WARNING, AtlErrorCodes.SOFTWARE_OUTPUT, "No TJ_MAX metric value found", "HWMETRICSATL");
                }

                //Turbo Estimate metric name  
                string turboMetricName = "HW::CORE:IA_TURBO_ESTIMATE:PERCENT:";
                string freqLFMMetric = "HW_META:::IA_LFM_MHZ::";
                string freqTurboMetric = "HW_META:::IA_MAX_NON_TURBO_FREQ_MHZ::";

                // Define metric that determines if metric will be generated
                double freqLFM = engine.GetMetricValue(freqLFMMetric);
                double freqTurbo = engine.GetMetricValue(freqTurboMetric);

                if ((freqTurbo > 0) && (freqLFM > 0))
                {
                    #region TurboEstimateQuery

                    //Define Estimate String to pass into query
                    const string TurboEstimateQuery = @"

                                select date(t.MEASUREMENT_TIME) as measurement_time, '{0}' as metric_name, T.PRIVATE_DATA as instance, COUNT(*) as samples, ROUND(AVG(value),2) as mean, 
                                cast(0 as float) as HistMin,100.0 as HistMax,
		  	                    sum(case when value >=0 and value <= 10 then 1 else 0 end) as bin0,
			                    sum(case when value >10 and value <= 20 then 1 else 0 end) as bin1,
			                    sum(case when value >20 and value <= 30 then 1 else 0 end) as bin2,
			                    sum(case when value >30 and value <= 40 then 1 else 0 end) as bin3,
			                    sum(case when value >40 and value <= 50 then 1 else 0 end) as bin4,
		                        sum(case when value >50 and value <= 60 then 1 else 0 end) as bin5,
			                    sum(case when value >60 and value <= 70 then 1 else 0 end) as bin6,
			                    sum(case when value >70 and value <= 80 then 1 else 0 end) as bin7,
			                    sum(case when value >80 and value <= 90 then 1 else 0 end) as bin8,
			                    sum(case when value >90 then 1 else 0 end) as bin9,
                                cast(round(max(value),3) as float) as maxval
			                    
			
	                            FROM ( SELECT (D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION,D.private_data,
                                case when value >= {1} then 100  when value <= {2} then 0 when value > {3} and value < {4} then 100 * (value - {5})/({6} - {7}) end  as value
	                            FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D 
                                ON I.ID_INPUT = D.ID_INPUT AND  I.SESSION_ID = D.SESSION_ID 
                                INNER JOIN input_libraries L  ON I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and  I.SESSION_ID=L.SESSION_ID
                                WHERE I.input_description= 'HW::CORE:AVG_FREQ:MHZ:' and L.NAME='HWIL' and D.PRIVATE_DATA > 0 )  T
						        GROUP BY date(T.MEASUREMENT_TIME), T.INPUT_DESCRIPTION ,T.PRIVATE_DATA";

                    // Arguments follow the placeholders: {0} is the metric name, {1}, {4} and {6}
                    // are the max non-turbo frequency, and {2}, {3}, {5} and {7} are LFM. Example:
                    // LFM 800, max non-turbo 2800 and a sample of 1800 give 100 * 1000 / 2000 =
                    // 50, which is counted in bin4.
                    string turboQuery = string.Format(TurboEstimateQuery, turboMetricName, freqTurbo, freqLFM, freqLFM, freqTurbo, freqLFM, freqTurbo, freqLFM);

                    #endregion

                    //Perform Turbo Estimate calculations
                    DataTable resultTable1 = engine.RetrieveTableData(turboQuery);
                    if ((resultTable1 != null) && (resultTable1.Rows.Count > 0))
                    {
                        mergeHistoTables.Merge(resultTable1);
                    }
                    else
                    {
                        // Logged as an error because the frequency bounds were present but no
                        // frequency samples produced rows.
                        task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE_OUTPUT, "Missing or Invalid Core Avg Freq Metric, so failed to generate histogram", "HWMETRICSATL");
                    }
                }
                else
                {
                    task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE_OUTPUT, "Missing HW meta metrics LFM freq or LFM turbo freq, so failed to generate Turbo estimate histogram", "HWMETRICSATL");
                }

                //Define Histogram configuration for GT C0
                uint numBins2 = 10;
                // GT C0 residency uses the same 0–100 layout as core C0, with starts 0, 10, ...,
                // 90.
                HistogramStats GTC0_Histogram = new HistogramStats(numBins2);
                GTC0_Histogram.HistogramMax = 100;
                GTC0_Histogram.HistogramMin = 0;
                GTC0_Histogram.MetricName = "HW:::GT_C0_RESIDENCY::";
                double binSize2 = GTC0_Histogram.HistogramMax / numBins2;
                for (int i = 0; i < (long)numBins2; ++i)
                {
                    GTC0_Histogram.HistBins[i] = i * binSize2;
                }

                // Generate the Histogram (C0 uses HW:::GT_C0_RESIDENCY:: metric)
                DataTable resultTable2 = engine.RetrieveHistogram(GTC0_Histogram);
                if ((resultTable2 != null) && (resultTable2.Rows.Count > 0))
                {
                    mergeHistoTables.Merge(resultTable2);
                }
                else
                {
                    task.LogAtlMessage(LogLevel.WARNING, AtlErrorCodes.SOFTWARE_OUTPUT, "No " + GTC0_Histogram.MetricName + " metric found to merge to HWStats table", "HWMETRICSATL");
                }

                //Define Histogram configuration for ChipsetTemperature:CENTIGRADE
                uint numBins3 = 10;
                // Chipset temperature histogram with ten bins and a declared range of 0 to 110
                // degrees.
                HistogramStats Temperature_Histogram = new HistogramStats(numBins3);
                Temperature_Histogram.HistogramMax = 110;
                Temperature_Histogram.HistogramMin = 0;
                Temperature_Histogram.MetricName = "HW:::CHIPSET_TEMPERATURE:CENTIGRADE:";
                double binSize3 = GTC0_Histogram.HistogramMax / numBins;
                for (int i = 0; i < (long)numBins3; ++i)
                {
                    Temperature_Histogram.HistBins[i] = i * binSize3;
                }

                // Generate the Histogram (uses HW:::CHIPSET_TEMPERATURE:CENTIGRADE: metric)
                DataTable resultTable3 = engine.RetrieveHistogram(Temperature_Histogram);
                if ((resultTable3 != null) && (resultTable3.Rows.Count > 0))
                {
                    mergeHistoTables.Merge(resultTable3);
                }
                else
                {
                    task.LogAtlMessage(LogLevel.WARNING, AtlErrorCodes.SOFTWARE_OUTPUT, "No " + Temperature_Histogram.MetricName + " metric found to merge to HWStats table", "HWMETRICSATL");
                }

                LogQueryResultsConfig lqr_Config1 = new LogQueryResultsConfig();
                lqr_Config1.Prefix = header;
                lqr_Config1.DirectoryPath = options.CollectorDataLocation;
                lqr_Config1.FilenamePrefix = FilePrefix;
                // Writes every merged histogram in one call. If all of them were empty, the merged
                // table has neither rows nor columns.
                engine.logDataTableResults(lqr_Config1, mergeHistoTables);

                // Log psys rap query results into a csv with hourly stats.(1h)
                #region GetPSYSRAPHourlyLoggingString

                const string psysrapHourly = @"SELECT datetime((strftime('%s', measurement_time) / 3600) * 3600, 'unixepoch') , I.INPUT_DESCRIPTION,D.private_data,count(*),ROUND(AVG(D.VALUE),2),ROUND(MAX(D.VALUE),2)   
                                         FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D 
                                         ON I.ID_INPUT = D.ID_INPUT AND  I.SESSION_ID = D.SESSION_ID 
                                         INNER JOIN input_libraries L  ON I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID
                                         WHERE I.input_description IN ('HW:::PSYS_RAP:WATTS:') and L.NAME='HWIL' AND D.PRIVATE_DATA > 0
								         GROUP BY datetime((strftime('%s', measurement_time) / 3600) * 3600, 'unixepoch') , I.INPUT_DESCRIPTION ,D.PRIVATE_DATA ";

                #endregion
                LogQueryResultsConfig lqr_Config2 = new LogQueryResultsConfig();
                lqr_Config2.Prefix = header;
                lqr_Config2.Query = psysrapHourly;
                lqr_Config2.DirectoryPath = options.CollectorDataLocation;
                // A fixed filename prefix, separate from FilePrefix, so the hourly output is named
                // apart from the histogram output.
                lqr_Config2.FilenamePrefix = "V8HWMETRIC_HOURLYSTATS";
                engine.LogQueryResults(lqr_Config2);

            }
            catch (Exception exc)
            {
                // Logs the full exception text. Every step after the failing one is skipped,
                // including the hourly file.
                task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE, "Exception while running HWMeta_MetricHisto analyzer task: " + exc.ToString(), "HWMETRICSATL");
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }

    }

    /// <summary>
    /// Writes the daily count, mean, min and max for every HWIL metric starting with HW: except
    /// those reported by the other analyzers.
    /// </summary>
    class HWMeta_HWMetricStats
    {

        /// <summary>
        /// Descriptions excluded from the stats query; Analyze adds the entries at its start.
        /// </summary>
        private List<string> KnownHWILMetricsList = new List<string>();

        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, HWMetaAnalyzerTask task, string FilePrefix)
        {
            KnownHWILMetricsList.Add("HW::CORE:TEMPERATURE:CENTIGRADE:");
            KnownHWILMetricsList.Add("HW::CORE:AVG_FREQ:MHZ:");
            KnownHWILMetricsList.Add("HW::CORE:C0:PERCENT:");
            KnownHWILMetricsList.Add("HW::PACKAGE:RAP:WATTS:");
            KnownHWILMetricsList.Add("HW:::PSYS_RAP:WATTS:");
            KnownHWILMetricsList.Add("HW:::GT_C0_RESIDENCY::");
            KnownHWILMetricsList.Add("HW:::CHIPSET_TEMPERATURE:CENTIGRADE:");

            // Builds a quoted, comma-separated SQL list: two entries A and B give 'A','B', and no
            // comma follows the last entry.
            var sb = new StringBuilder();

            int numberOfMetrics = KnownHWILMetricsList.Count();

            for (int _i = 0; _i < numberOfMetrics; ++_i)
            {
                sb.Append("'").Append(KnownHWILMetricsList[_i]).Append("'");
                if (_i < (numberOfMetrics - 1))
                {
                    sb.Append(",");
                }
            }

            #region GetHWMetricHistoStringV1

            // {0} receives the list above inside NOT IN, so only HW: descriptions outside it are
            // summarised. Rows with PRIVATE_DATA above 0 are grouped and ordered by day,
            // description and instance.
            const string HWMetricHistoString = @"   SELECT date(D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION,D.private_data,count(*),ROUND(AVG(D.VALUE),2),ROUND(MIN(D.VALUE),2),ROUND(MAX(D.VALUE),2)   FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D 
                                                ON I.ID_INPUT = D.ID_INPUT AND  I.SESSION_ID = D.SESSION_ID 
                                                INNER JOIN input_libraries L  ON I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID
                                            WHERE I.input_description LIKE('HW:%') and L.NAME='HWIL' AND D.PRIVATE_DATA > 0
											and I.input_description NOT IN ( {0} ) GROUP BY date(D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION ,D.PRIVATE_DATA
											order by date(D.MEASUREMENT_TIME),I.INPUT_DESCRIPTION,D.PRIVATE_DATA";

            #endregion
            // Runs outside the try below, so a failure here reaches the catch in Execute instead
            // of this method's catch.
            string HWStatsQuery = String.Format(HWMetricHistoString, sb.ToString());

            DBQueryEngine engine = new DBQueryEngine();
            try
            {
                engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                //Get the the header info
                string header = null;
                engine.GetV8RowHeader(options.SystemGuid, out header);

                //Logging the HW_METRICS_STATS results
                LogQueryResultsConfig hw_Stats = new LogQueryResultsConfig();
                hw_Stats.Prefix = header;
                hw_Stats.DirectoryPath = options.CollectorDataLocation;
                hw_Stats.FilenamePrefix = FilePrefix;
                hw_Stats.Query = @HWStatsQuery;
                engine.LogQueryResults(hw_Stats);
            }
            catch (Exception exc)
            {
                task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE, "Exception while running HWMeta_MetricStats analyzer task: " + exc.ToString(), "HWMETRICSATL");
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }
    }

    /// <summary>
    /// Builds a package power histogram whose bin starts are scaled to the system's base TDP.
    /// </summary>
    class HWMeta_PkgRAP
    {
        /// <summary>
        /// Create a histogram of the HW PWR Consumption
        /// </summary>
        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, HWMetaAnalyzerTask task, string FilePrefix)
        {
            DBQueryEngine engine = new DBQueryEngine();
            DataTable mergeHistoTables = new DataTable();
            try
            {
                engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // Define Name of metric for base validation and calculation
                string baseTdpMetric = "HW_META:::BASETDP:WATTS:";

                // Define metric that determines if metric will be generated
                double baseTdp1 = engine.GetMetricValue(baseTdpMetric);

                if (baseTdp1 > 0)
                {
                    //Define numBins, BinLabel and HistogramConfiguration for PkgRAP Sleep histogram
                    uint numBins = 21;
                    string PkgRAPBinLabel = "Daily";
                    // 21 bins labelled Daily; the min, max and metric name columns are switched
                    // off for this output.
                    HistogramStats PkgRAPHistogram2 = new HistogramStats(numBins, PkgRAPBinLabel);
                    PkgRAPHistogram2.IncludeHistMin = false;
                    PkgRAPHistogram2.IncludeHistMax = false;
                    PkgRAPHistogram2.IncludeMetricName = false;
                    PkgRAPHistogram2.MetricName = "HW::PACKAGE:RAP:WATTS:";

                    //Populate Histogram bins
                    double binSize2 = 0.5 * baseTdp1 / 10;
                    for (int i = 0; i < 10; ++i)
                    {
                        PkgRAPHistogram2.HistBins[i] = i * binSize2;
                    }

                    binSize2 = (0.5 * baseTdp1) / 5;
                    for (int i = 0; i < 5; ++i)
                    {
                        PkgRAPHistogram2.HistBins[i + 10] = (0.5 * baseTdp1) + (i * binSize2);
                    }

                    binSize2 = (baseTdp1 / 5);
                    for (int i = 0; i < 5; ++i)
                    {
                        PkgRAPHistogram2.HistBins[i + 15] = baseTdp1 + (i * binSize2);
                    }

                    // The last start is 2 × TDP, which continues the TDP/5 steps: 30 for a 15 W
                    // base TDP.
                    PkgRAPHistogram2.HistBins[20] = 2 * baseTdp1;

                    //Generate Histogram
                    DataTable resultTable4 = engine.RetrieveHistogram(PkgRAPHistogram2);
                    if ((resultTable4 != null) && (resultTable4.Rows.Count > 0))
                    {
                        mergeHistoTables.Merge(resultTable4);
                    }
                    else
                    {
                        task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE_OUTPUT, "Failed in generating PKG RAP Histogram", "HWMETRICSATL");
                        // Returns without writing anything; the finally block still closes the
                        // connection.
                        return;
                    }

                    //Get the the header info
                    string header = null;
                    // The header is read only after a non-empty histogram, so a failed histogram
                    // costs no header query.
                    engine.GetV8RowHeader(options.SystemGuid, out header);

                    LogQueryResultsConfig lqr_Config1 = new LogQueryResultsConfig();
                    lqr_Config1.Prefix = header;
                    lqr_Config1.DirectoryPath = options.CollectorDataLocation;
                    lqr_Config1.FilenamePrefix = FilePrefix;
                    engine.logDataTableResults(lqr_Config1, mergeHistoTables);
                }
                else
                {
                    task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE_OUTPUT, "Missing Base TDP metric, couldn't generate PKG RAP Histogram", "HWMETRICSATL");
                }
            }
            catch (Exception exc)
            {
                task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.SOFTWARE, "Exception while running HWMetrics_PkgRAP analyzer task: " + exc.Message, "HWMETRICSATL");
                options.Logger.Log(LogLevel.ERROR, "Exception while running HWMetrics_PkgRAP " + exc.ToString());
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }

    }

}
