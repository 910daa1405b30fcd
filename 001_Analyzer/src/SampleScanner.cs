/*
 * Builds memory histograms and threshold events from a stream of performance-counter samples, and
 * writes the histograms to a TDT text file. The constructor fills the header data and registers
 * three histogram definitions. Each definition is a HistogramList keyed by name, and every counter
 * they need goes into one shared set. Samples are pushed in one at a time; the feed methods drop
 * non-numeric samples and counters outside the set, and the histogram feed also drops times
 * outside the interval. Each HistogramList keeps one histogram per calendar day. Plain histograms
 * count X values per bin, while two-counter histograms pair X and Y samples with equal timestamps
 * and keep a mean Y per X bin. CloseEventDetector, called after the last sample, writes the header
 * and one row per daily histogram, and failures in the entry points are appended as warnings to
 * the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// Holds the counter set, histogram lists and event state for one interval; every feed method
    /// reads collections that ParseConfig creates, so construction must come first.
    /// </summary>
    public class SampleScanner
    {
        /// <summary>
        /// The slash and colon are escaped so they are written literally instead of being replaced
        /// by the current culture's date and time separators.
        /// </summary>
        internal const string StandardDateTimeFormat = @"MM\/dd\/yyyy HH\:mm\:ss";

        /// <summary>
        /// RecordEvent opens this path in append mode for each completed event, so it must hold a
        /// writable path before any event closes.
        /// </summary>
        internal string EventSummaryFile;

        /// <summary>
        /// Caller-owned list; failures are appended here as warning text instead of propagating as
        /// exceptions.
        /// </summary>
        internal List<string> Msgs;
        /// <summary>
        /// Union of X and Y counter names across all registered histograms; both feed methods drop
        /// any sample whose counter is not in it.
        /// </summary>
        public HashSet<string> AllCountersSet;
        /// <summary>
        /// Per-counter event state keyed by counter name; the event feed looks up the sample's
        /// counter here.
        /// </summary>
        public Dictionary<string, SampleEvent> SampleEventDictionary;
        /// <summary>
        /// Keyed by histogram name; TDTFile writes only the entries whose names start with the
        /// metric prefix.
        /// </summary>
        public Dictionary<string, HistogramList> HistogramsDictionary;
        /// <summary>
        /// A struct stored as a field, so the member assignments in ParseConfig and
        /// RecordHistograms change this field directly; TDTFile later receives a copy of it.
        /// </summary>
        public HeaderData TdtHeaderData;

        public SampleScanner(string TdtFileFolder, Interval.dtSysInfo sysInfo, DateTime intervalStart, DateTime intervalEnd, string component, List<string> msgs)
        {
            // Msgs is stored before the try so the catch can report into it; after a failure the
            // object is still returned, possibly with only part of its state built.
            Msgs = msgs;
            try
            {
                // Creating the folder up front lets the TDTFile constructor open its output file
                // there without failing on a missing directory.
                if (!Directory.Exists(TdtFileFolder)) Directory.CreateDirectory(TdtFileFolder);
                ParseConfig(sysInfo, intervalStart, intervalEnd, component, TdtFileFolder);

            }
            catch (Exception ex)
            {
                Msgs.Add("Warning: Failed in SampleScanner with mgs: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates fresh collections, so a second call discards all earlier histograms and
        /// counters. It then fills the header and registers three histograms, each with an X
        /// minimum of 0 and a 5-second sampling period.
        /// </summary>
        public void ParseConfig(Interval.dtSysInfo sysInfo, DateTime intervalStart, DateTime intervalEnd, string component, string tdtFileFolder)
        {
            AllCountersSet = new HashSet<string>();
            HistogramsDictionary = new Dictionary<string, HistogramList>();
            SampleEventDictionary = new Dictionary<string, SampleEvent>();

            TdtHeaderData.FileDirectory = tdtFileFolder;
            TdtHeaderData.SerialNum = sysInfo.SerialNum;
            TdtHeaderData.Model = sysInfo.Model;
            TdtHeaderData.Component = component;
            TdtHeaderData.IntervalStart = intervalStart;
            TdtHeaderData.IntervalEnd = intervalEnd;
            // ToUniversalTime treats Local or Unspecified values as local time and leaves a Utc
            // value unchanged; both forms are written to the TDT header.
            TdtHeaderData.IntervalStartUTC = intervalStart.ToUniversalTime();
            TdtHeaderData.IntervalEndUTC = intervalEnd.ToUniversalTime();

            string XAxisCounterName, YAxisCounterName, HistogramName;
            // Physical memory divided by 1024*1024 gives the X range in megabytes, matching the
            // Available Mbytes counter; for example 8589934592 gives 8192.
            double memory = BasicSystemInfo.countPhysicalMemory();
            double XAxisMax = memory / (1024.0 * 1024.0); // to megabytes
            // With DeltaSecond of 1, a histogram accepts a new sample only when at least 4 seconds
            // have passed since its last accepted one.
            double samplingPeriodSeconds = 5;

            // X is available megabytes from 0 to total memory; PERCENTAGE headers express each
            // bin's upper edge as a percent of that total.
            HistogramName = "MemoryAvailPercent";
            XAxisCounterName = @"\Memory\Available Mbytes";
            YAxisCounterName = null;
            XAxisMax = memory / (1024.0 * 1024.0);
            AddCounter(HistogramName, XAxisCounterName, 0, XAxisMax, YAxisCounterName, Histogram.BinHeaderType.PERCENTAGE, samplingPeriodSeconds);

            // Fixed range of 0 to 10000 reads per second; with 21 bins the width is 500, so the
            // headers run 500.000, 1000.000 up to 10000.000, then AboveMax.
            HistogramName = "MemoryPagesReadPerSec";
            XAxisCounterName = @"\Memory\Page Reads/sec";
            YAxisCounterName = null;
            XAxisMax = 10000;
            AddCounter(HistogramName, XAxisCounterName, 0, XAxisMax, YAxisCounterName, Histogram.BinHeaderType.RAW_VALUE, samplingPeriodSeconds);

            // Two-counter histogram: it bins by available megabytes and stores, per bin, the mean
            // page-read rate of the samples that share a timestamp with the X sample.
            HistogramName = "MemoryPagesReadPerSecByAvailBin";
            XAxisCounterName = @"\Memory\Available Mbytes";
            YAxisCounterName = @"\Memory\Page Reads/sec";
            XAxisMax = memory / (1024.0 * 1024.0);
            AddCounter(HistogramName, XAxisCounterName, 0, XAxisMax, YAxisCounterName, Histogram.BinHeaderType.PERCENTAGE, samplingPeriodSeconds);
        }

        /// <summary>
        /// A duplicate HistogramName makes Dictionary.Add throw, and the catch turns that into a
        /// warning, but by then the counter names are already in the set.
        /// </summary>
        internal void AddCounter(string HistogramName, string XAxisCounterName, double XAxisMin, double XAxisMax, string YAxisCounterName, Histogram.BinHeaderType headerType, double samplingPeriodSeconds)
        {
            try
            {
                // HashSet.Add ignores duplicates anyway, so the Contains check does not change the
                // result.
                if (!AllCountersSet.Contains(XAxisCounterName)) AllCountersSet.Add(XAxisCounterName);
                // Null or empty Y names are left out, so single-counter histograms add only their
                // X counter.
                if (!string.IsNullOrEmpty(YAxisCounterName)) AllCountersSet.Add(YAxisCounterName);

                HistogramsDictionary.Add(HistogramName, new HistogramList(HistogramName, XAxisCounterName, XAxisMin, XAxisMax, YAxisCounterName, headerType, samplingPeriodSeconds));
            }
            catch (Exception ex)
            {
                Msgs.Add("Warning: Failed in AddCounter with mgs: " + ex.Message);
            }
        }

        #region """consume/process streaming data"""
        /// <summary>
        /// Entry point for each streamed sample; accepted samples go to every list, and each list
        /// then keeps only samples of its own counters.
        /// </summary>
        public void FeedInSampleLikeDataStreamForHistograms(SampleData sample)
        {
            // e.g., sample.TimeStamp, sample.CounterName,  sample.type, sample.dval, sample.ival, sample.index)
            try
            {
                if (sample.type != SampleDataType.NUM) // only number counter support histogram
                {
                    return;
                }
                if (!AllCountersSet.Contains(sample.CounterName)) // ignore if not a counter of interest
                {
                    return;
                }
                // Both interval ends are inclusive.
                if (!(sample.TimeStamp >= TdtHeaderData.IntervalStart && sample.TimeStamp <= TdtHeaderData.IntervalEnd))
                {// ignore if sample happened outside the interesting interval
                    return;
                }

                // A single Available Mbytes sample reaches both the MemoryAvailPercent and
                // MemoryPagesReadPerSecByAvailBin lists.
                foreach (KeyValuePair<string, HistogramList> entry in HistogramsDictionary)
                {
                    HistogramList histList = entry.Value;
                    histList.UpdateHistogramList(sample);
                }                

            }
            catch (Exception ex)
            {
                Msgs.Add("Warning: Failed in FeedInSampleLikeDataStreamForHistograms with mgs: " + ex.Message);
            }
        }

        /// <summary>
        /// Tracks a per-counter event: a run of consecutive samples whose values lie inside the
        /// counter's inclusive window. The run opens on the first in-range sample, keeps a running
        /// mean and closes on the first out-of-range sample, which passes the event to RecordEvent.
        /// </summary>
        public void FeedInSampleLikeDataStreamForEvents(SampleData sample)
        {
            try
            {
                if (!AllCountersSet.Contains(sample.CounterName))  // ignore if not a counter of interest
                {
                    return;
                }
                if (sample.type != SampleDataType.NUM) // only number counter support event detector
                {
                    return;
                }

                // Reads the window bounds from this counter's entry in SampleEventDictionary.
                WindowFilter windowFilter = SampleEventDictionary[sample.CounterName].windowFilter;
                double counterValue = sample.dval;
                SampleEvent sampleEvent;

                // if counter value within counter filter scope, then started detect event or feed data into the event for average computation
                if (sample.dval >= windowFilter.Min && sample.dval <= windowFilter.Max)
                {
                    if (!SampleEventDictionary.TryGetValue(sample.CounterName, out sampleEvent))
                    {
                        return;
                    }
                    if (!(sampleEvent.bEvent))
                    {// start detecting the event
                        sampleEvent.StartTime = sample.TimeStamp;
                        // The first value seeds the mean, and nrSamples goes from 0 to 1.
                        sampleEvent.Average = sample.dval;
                        sampleEvent.nrSamples++;
                        sampleEvent.bEvent = true;
                        sampleEvent.EndTime = sample.TimeStamp;
                    }
                    else
                    {// ongoing event and data feeding
                        // Running mean without a stored sum: with Average 4 over 3 samples and a
                        // new value of 8, the result is 4*3/4 + 8/4 = 5.
                        sampleEvent.Average = sampleEvent.Average * (sampleEvent.nrSamples) / (sampleEvent.nrSamples + 1) + sample.dval / (sampleEvent.nrSamples + 1);
                        sampleEvent.nrSamples++;
                        sampleEvent.EndTime = sample.TimeStamp;
                    }
                    // SampleEvent is a class, so this stores the same object back; its fields were
                    // already updated through sampleEvent.
                    SampleEventDictionary[sample.CounterName] = sampleEvent;
                }
                else // if counter filer didn't hit, the event ended or no event a thead
                {
                    if (!SampleEventDictionary.TryGetValue(sample.CounterName, out sampleEvent))
                    {
                        return;
                    }
                    if (!(sampleEvent.bEvent)) // no event at all
                    {
                        return;
                    }
                    if (sampleEvent.bEvent) // ended the event
                    {
                        // The closing sample's time becomes EndTime, although its value was
                        // outside the window and is not in the mean.
                        sampleEvent.EndTime = sample.TimeStamp;
                        RecordEvent(sample.CounterName, sampleEvent);
                        // reset the event                       
                        SampleEvent sampleEventReset = new SampleEvent(sampleEvent.windowFilter.Min, sampleEvent.windowFilter.Max);
                        // A fresh object with the same bounds clears the count, mean and flag, so
                        // the next in-range sample opens a new event.
                        SampleEventDictionary[sample.CounterName] = sampleEventReset;
                        return;
                    }
                }


            }
            catch (Exception ex)
            {
                Msgs.Add("Warning: Failed in FeedInSampleLikeDataStreamForEvents with mgs: " + ex.Message);
            }
        }

        /// <summary>
        /// Appends one CSV line per finished event: start, end, counter, sample count and mean,
        /// with a trailing comma. The file is opened and closed on every call.
        /// </summary>
        internal void RecordEvent(string counterName, SampleEvent sampleEvent)
        {
            StreamWriter sw = null;
            try
            {
                // FileMode.Append creates the file if it is missing and writes after any existing
                // content.
                sw = new StreamWriter(new FileStream(EventSummaryFile, FileMode.Append, FileAccess.Write), Encoding.UTF8);
                // Average uses the current culture's default double formatting, unlike the F3
                // format used in the TDT file.
                sw.WriteLine(sampleEvent.StartTime.ToString(StandardDateTimeFormat) + ","
                    + sampleEvent.EndTime.ToString(StandardDateTimeFormat) + ","
                    + counterName + ","
                    + sampleEvent.nrSamples + ","
                    + sampleEvent.Average + ",");
                sw.Close();
            }
            catch (Exception ex)
            {
                // Closing here releases the file handle when the write fails after the writer was
                // opened.
                if (sw != null) sw.Close();
                Msgs.Add("Warning: Failed in RecordEvent with mgs: " + ex.Message);
            }
        }



        #endregion


        #region """finalize and serialize the histograms and close event detector"""
        /// <summary>
        /// The prefix is set before TDTFile is constructed because its constructor builds the file
        /// name from it and WriteHistogram filters histogram names by it; all three names
        /// registered in ParseConfig start with "Memory".
        /// </summary>
        internal void RecordHistograms()
        {
            try
            {
                // Create a new TDT file and Write the TDT File
                TdtHeaderData.MetricPrefix = "Memory";
                // TdtHeaderData is passed by value, so the TDTFile holds a copy that includes the
                // prefix just set.
                TDTFile newTdtFile = new TDTFile(TdtHeaderData);
                // true turns on the prefix filter.
                newTdtFile.WriteTDTFile(HistogramsDictionary, true);
            }
            catch (Exception ex)
            {
                Msgs.Add("Warning: Failed in RecordHistograms with mgs: " + ex.Message);
            }
        }
        /// <summary>
        /// Call once after the last sample has been fed; this method writes the histogram file.
        /// </summary>
        public void CloseEventDetector()
        {
            RecordHistograms();
        }

        /// <summary>
        /// Inclusive value range used directly by events and, through the subclass, by histograms.
        /// </summary>
        public class WindowFilter
        {
            internal const int DefaultMin = 0;
            internal const int DefaultMax = 100;

            internal double Min;
            internal double Max;

            public WindowFilter(double min, double max)
            {
                Min = min;
                Max = max;
            }
        }

        /// <summary>
        /// Histogram settings shared by every histogram that one HistogramList creates.
        /// </summary>
        public class HistogramWindowFilter : WindowFilter
        {
            /// <summary>
            /// 21 bins: 20 of equal width spanning Min to Max, plus a final AboveMax bin.
            /// </summary>
            internal const int DefaultBinNums = 21;

            internal int BinNums;
            internal string XAxisCounterName = "";
            internal string YAxisCounterName = "";
            /// <summary>
            /// Placeholder Y name meaning "count the samples"; HistogramList compares against it to
            /// choose between Histogram and MultiCountersHistogram.
            /// </summary>
            internal string DefaultYAxisCounterName = "nrSamples";
            internal Histogram.BinHeaderType binHeaderType;
            internal double SamplingPeriodSeconds = 5;

            public HistogramWindowFilter(double min, double max, string xAxisCounterName, string yAxisCounterName, Histogram.BinHeaderType headerType, double samplingPeriodSeconds)
                : base(min, max)
            {
                // Min and Max are assigned again after the base constructor, with the same values.
                Min = min;
                Max = max;
                BinNums = DefaultBinNums;
                XAxisCounterName = xAxisCounterName;
                // Null or empty Y names become "nrSamples".
                if (string.IsNullOrEmpty(yAxisCounterName))
                    YAxisCounterName = DefaultYAxisCounterName;
                else
                    YAxisCounterName = yAxisCounterName;
                binHeaderType = headerType;
                SamplingPeriodSeconds = samplingPeriodSeconds;
            }
        }
        /// <summary>
        /// One day's distribution of a counter. HistogramValues holds a count per bin, alongside
        /// the start and end times of the accepted samples, their number and their mean.
        /// </summary>
        public class Histogram
        {
            public enum BinHeaderType { RAW_VALUE, PERCENTAGE };

            /// <summary>
            /// Slots in MultiCountersHistogram's pairing arrays.
            /// </summary>
            public const int XAxisCounterIndex = 0;
            public const int YAxisCounterIndex = 1;

            public DateTime StartTime;
            public DateTime EndTime;


            public double SamplingPeriodSeconds;
            /// <summary>
            /// Slack subtracted from the sampling period so that samples arriving slightly early
            /// are not dropped.
            /// </summary>
            public double DeltaSecond = 1.0;

            public int nrSamples;
            public double Average;

            public List<double> HistogramValues;
            public List<string> HistogramHeaders;
            public double Min;
            public double Max;
            public int BinNums;
            public double BinWidth;
            public string XAxisCounterName;
            public string YAxisCounterName;
            public BinHeaderType BinHeaderStrType;

            public Histogram(HistogramWindowFilter histoWinFil)
            {
                InitializeHistogram(histoWinFil);
            }

            /// <summary>
            /// The constructor calls this, and MultiCountersHistogram calls it a second time from
            /// its own constructor, which rebuilds the same empty lists.
            /// </summary>
            internal void InitializeHistogram(HistogramWindowFilter histoWinFil)
            {
                XAxisCounterName = histoWinFil.XAxisCounterName;
                // Set to DefaultYAxisCounterName, not to the filter's YAxisCounterName;
                // MultiCountersHistogram replaces it afterwards.
                YAxisCounterName = histoWinFil.DefaultYAxisCounterName;
                SamplingPeriodSeconds = histoWinFil.SamplingPeriodSeconds;
                // MinValue marks "no sample yet": it makes the first gap check pass and tells
                // UpdateHistogram to set StartTime.
                StartTime = DateTime.MinValue;
                EndTime = DateTime.MinValue;
                Min = histoWinFil.Min;
                Max = histoWinFil.Max;
                BinNums = histoWinFil.BinNums;
                HistogramValues = new List<double>();
                HistogramHeaders = new List<string>();

                BinHeaderStrType = histoWinFil.binHeaderType;

                // Dividing by BinNums - 1 spreads Min to Max over 20 bins and leaves the 21st for
                // values above Max; for example, 0 to 10000 gives a width of 500.
                double binWidth = (histoWinFil.Max - histoWinFil.Min) / (1.0 * (histoWinFil.BinNums - 1));
                double headerValue = 0.0;
                for (int i = 0; i < histoWinFil.BinNums; i++)
                {
                    // headerValue is the upper edge of bin i: Min + width*(i+1).
                    headerValue = histoWinFil.Min + binWidth * (i + 1);
                    HistogramValues.Add(0.0);
                    if (i != histoWinFil.BinNums - 1)
                    {
                        // This is a percent of Max, not of Max - Min; with Min 0 and Max 8192, bin
                        // 0's edge of 409.6 becomes 5.000.
                        if (BinHeaderStrType == BinHeaderType.PERCENTAGE)
                            headerValue = headerValue / Max * 100.0;
                        // Produces 20 numeric headers with three decimals, then AboveMax, so the
                        // header count equals BinNums.
                        HistogramHeaders.Add(headerValue.ToString("F3"));
                    }
                    else
                        HistogramHeaders.Add("AboveMax");
                }
                BinWidth = binWidth;
                nrSamples = 0;
                Average = 0.0;
            }

            public virtual void UpdateHistogram(SampleData sample)
            {
                // The gap is measured from the last accepted sample: with a period of 5 and slack
                // of 1, a sample 3.5 s after EndTime is dropped and one 4 s after is kept.
                if ((sample.TimeStamp - EndTime).TotalSeconds < SamplingPeriodSeconds - DeltaSecond) // ignore sample if gap less than 5s, DeltaSecond is to deal with imprecise sample time due to IO throttle
                    return;
                if (StartTime == DateTime.MinValue)
                {// start date not initialized, then this is the first sample, init it.
                    StartTime = sample.TimeStamp;
                }
                EndTime = sample.TimeStamp;
                double XAxisValue = sample.dval;
                int binIndex;

                // Values above Max go to the last bin; a value exactly at Max gives floor(20) =
                // 20, which is also the last bin.
                if (XAxisValue > Max)
                    HistogramValues[BinNums - 1]++;
                else
                {
                    // For example, with width 500 a value of 1234 gives floor(2.468) = 2.
                    binIndex = (int)Math.Floor((XAxisValue - Min) / BinWidth);
                    HistogramValues[binIndex]++;
                }
                // Same running-mean form as the events, applied to the X value.
                Average = ((nrSamples) / (1.0 * (nrSamples + 1))) * Average + XAxisValue / (1.0 * (nrSamples + 1));
                nrSamples++;
            }
        }

        /// <summary>
        /// Pairs X and Y samples that carry the same timestamp and, for each X bin, keeps the
        /// running mean of Y instead of a count; Average is the mean of all paired Y values.
        /// </summary>
        private class MultiCountersHistogram : Histogram
        {
            private int MetaCounterNum = 2;
            // containers for feeding in counter samples
            private DateTime MetaTimeStamp;
            private double[] MetaCounters;//// 0: XAxisCounter; 1: YAxisCounter
            private bool[] MetaCountersAvail;//// 0: XAxisCounter; 1: YAxisCounter
            /// <summary>
            /// Needed because HistogramValues holds means here, so each bin's weight must be
            /// counted separately.
            /// </summary>
            private int[] BinCounts; // number of pairs fed into each bin


            internal MultiCountersHistogram(HistogramWindowFilter histoWinFil, string yAxisCounterName)
                : base(histoWinFil)
            {
                InitializeHistogram(histoWinFil);
                MetaCounterNum = 2;
                MetaCounters = new double[MetaCounterNum];
                MetaCountersAvail = new bool[MetaCounterNum];
                BinCounts = new int[BinNums];
                for (int i = 0; i < MetaCounterNum; i++)
                {
                    MetaCounters[i] = 0.0;
                    MetaCountersAvail[i] = false;
                }

                // MinValue makes the first sample's timestamp differ, so it starts a new pair.
                MetaTimeStamp = DateTime.MinValue;

                XAxisCounterName = histoWinFil.XAxisCounterName;
                // Replaces the "nrSamples" name that InitializeHistogram set, so Y samples can be
                // matched by name.
                YAxisCounterName = yAxisCounterName;
            }

            public override void UpdateHistogram(SampleData sample)
            {
                // The gap is measured from the last completed pair, so both halves of a pair with
                // the same timestamp pass; after a pair at T, samples at T+5 pass.
                if ((sample.TimeStamp - EndTime).TotalSeconds < SamplingPeriodSeconds - DeltaSecond) // ignore sample if gap less than 5s
                    return;

                //reset timestamp and available indicator if they are not same, when egt a new sample, with a different timestamp
                int counterIdx = -1;
                // If X and Y name the same counter, the second test wins and the sample fills the
                // Y slot.
                if (sample.CounterName == XAxisCounterName)
                    counterIdx = Histogram.XAxisCounterIndex;
                if (sample.CounterName == YAxisCounterName)
                    counterIdx = Histogram.YAxisCounterIndex;

                // A new timestamp discards any half-filled pair; the sample becomes the first half
                // of a new pair, or only clears the state if its counter matches neither name.
                if (DateTime.Compare(MetaTimeStamp, sample.TimeStamp) != 0)
                {// reset the timestamp and timestamp and availability marks
                    for (int i = 0; i < MetaCounterNum; i++)
                    {
                        MetaCountersAvail[i] = false;
                        MetaCounters[i] = 0.0;
                    }
                    MetaTimeStamp = sample.TimeStamp;
                    if (counterIdx != -1)
                    {
                        MetaCounters[counterIdx] = sample.dval;
                        MetaCountersAvail[counterIdx] = true;
                    }
                }
                else
                {
                    if (counterIdx != -1)
                    {
                        MetaCounters[counterIdx] = sample.dval;
                        MetaCountersAvail[counterIdx] = true;

                        // Only a complete pair feeds the histogram; a repeated counter at the same
                        // timestamp overwrites its own slot.
                        if (MetaCountersAvail[Histogram.XAxisCounterIndex] && MetaCountersAvail[Histogram.YAxisCounterIndex])
                        {// now feed sample in
                            int binIndex = -1;
                            if (MetaCounters[Histogram.XAxisCounterIndex] > Max)
                                binIndex = BinNums - 1; // above max
                            else
                            {
                                binIndex = (int)Math.Floor((MetaCounters[Histogram.XAxisCounterIndex] - Min) / BinWidth);
                            }
                            // An X value below Min gives a negative index, and that pair is not
                            // recorded.
                            if (binIndex >= 0)
                            {
                                if (StartTime == DateTime.MinValue)
                                {// start date not initialized, then this is the first sample, init it.
                                    StartTime = sample.TimeStamp;
                                }
                                EndTime = sample.TimeStamp;
                                // Each bin holds a running mean of the Y counter, weighted by
                                // that bin's own count.
                                HistogramValues[binIndex] = HistogramValues[binIndex] * (BinCounts[binIndex] / (1.0 * (BinCounts[binIndex] + 1.0))) + MetaCounters[Histogram.YAxisCounterIndex] * (1.0 / (1.0 * (BinCounts[binIndex] + 1.0)));
                                // The count is incremented after use: a bin mean of 100 over 2
                                // pairs plus a new Y of 130 gives 100*2/3 + 130/3 = 110.
                                BinCounts[binIndex]++;
                                // Running mean of Y over all recorded pairs, across every bin.
                                Average = ((nrSamples) / (1.0 * (nrSamples + 1))) * Average + (MetaCounters[Histogram.YAxisCounterIndex]) / (1.0 * (nrSamples + 1));
                                nrSamples++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sequence of histograms for one definition, one per calendar day of the sample
        /// timestamps; all of them share one HistogramWindowFilter.
        /// </summary>
        public class HistogramList
        {
            private string XAxisCounterName;
            private string YAxisCounterName;
            private string HistogramName;

            /// <summary>
            /// Counters this list reacts to: the X counter, plus Y only when it is a real counter
            /// name.
            /// </summary>
            public HashSet<string> CounterSet;
            /// <summary>
            /// Holds Histogram or MultiCountersHistogram objects typed as object; the writer casts
            /// them to Histogram.
            /// </summary>
            public List<object> HistoList;

            /// <summary>
            /// Timestamp of the sample that opened the newest histogram; its Date decides when a
            /// new day starts.
            /// </summary>
            private DateTime CurrentStartTime;
            private HistogramWindowFilter HistoWindowFilter;

            public HistogramList(string histogramName, string xAxisCounterName, double xAxisMin, double xAxisMax, string yAxisCounterName, Histogram.BinHeaderType headerType, double samplingPeriodSeconds)
            {
                HistogramName = histogramName;
                CounterSet = new HashSet<string>();
                XAxisCounterName = xAxisCounterName;
                HistoWindowFilter = new HistogramWindowFilter(xAxisMin, xAxisMax, xAxisCounterName, yAxisCounterName, headerType, samplingPeriodSeconds);
                CounterSet.Add(XAxisCounterName);
                // A Y name equal to "nrSamples" is treated like no Y counter, so the list builds
                // plain counting histograms.
                if (string.IsNullOrEmpty(yAxisCounterName) || yAxisCounterName == HistoWindowFilter.DefaultYAxisCounterName)
                {
                    YAxisCounterName = HistoWindowFilter.DefaultYAxisCounterName;
                }
                else
                {
                    YAxisCounterName = yAxisCounterName;
                    CounterSet.Add(YAxisCounterName);
                }
                HistoList = new List<object>();
            }

            public void UpdateHistogramList(SampleData sample)
            {
                // if time stamp out of current histogram window range, then create a new histogram
                if (!CounterSet.Contains(sample.CounterName))
                    return;

                Object histogram = null;

                // A new histogram starts when the list is empty or the sample's date is later than
                // the current start date; samples at 23:59:58 and then 00:00:03 the next day land
                // in different histograms. An earlier date opens none, so such a sample goes to
                // the current one.
                if (HistoList.Count == 0 || sample.TimeStamp.Date > CurrentStartTime.Date)
                {
                    if (YAxisCounterName == HistoWindowFilter.DefaultYAxisCounterName)
                        histogram = new Histogram(HistoWindowFilter);
                    else
                        histogram = new MultiCountersHistogram(HistoWindowFilter, YAxisCounterName);
                    HistoList.Add(histogram);
                    CurrentStartTime = sample.TimeStamp;
                }

                histogram = HistoList[HistoList.Count - 1];
                if (histogram != null) // the last histogram is not out of the window interval
                {
                    // This test matches the one used at creation, so each cast below targets the
                    // type that was created.
                    if (YAxisCounterName == HistoWindowFilter.DefaultYAxisCounterName)
                    {
                        Histogram hist = (Histogram)(HistoList[HistoList.Count - 1]);
                        hist.UpdateHistogram(sample);
                    }
                    else
                    {
                        MultiCountersHistogram hist = (MultiCountersHistogram)(HistoList[HistoList.Count - 1]);
                        hist.UpdateHistogram(sample);
                    }
                }

            }
        }

        /// <summary>
        /// Mutable state of one counter's event; bEvent is true while a run is open.
        /// </summary>
        public class SampleEvent
        {
            internal DateTime StartTime;
            internal DateTime EndTime;
            internal int nrSamples;
            internal double Average;

            internal bool bEvent;

            /// <summary>
            /// Inclusive bounds, carried over when the event is reset.
            /// </summary>
            internal WindowFilter windowFilter;

            public SampleEvent(double min, double max)
            {
                StartTime = DateTime.MinValue;
                EndTime = DateTime.MinValue;
                nrSamples = 0;
                Average = 0.0;
                bEvent = false;
                windowFilter = new WindowFilter(min, max);
            }
        }
        #endregion

        #region """tdt file format runtime serialization"""
        #region """data structures"""
        /// <summary>
        /// Writes one TDT text file. The constructor creates or truncates the file and opens the
        /// writer immediately, and WriteTDTFile closes that writer when it finishes.
        /// </summary>
        public class TDTFile
        {
            public string TDTFileName;
            public string TDTFileFullName;
            public HeaderData headerData;
            public StreamWriter sw = null;
            /// <summary>
            /// Same literal-separator format as StandardDateTimeFormat.
            /// </summary>
            public string dateTimeFormat = @"MM\/dd\/yyyy HH\:mm\:ss";
            public string VersionDate = "10/08/2014 00:00:00";

            public TDTFile(HeaderData tdtheaderData)
            {
                headerData = tdtheaderData;
                // HH is the 24-hour clock, so intervals ending at 01:00 and 13:00 on the same day
                // give different file names.
                TDTFileName = headerData.MetricPrefix + headerData.Component + headerData.IntervalEnd.ToString("yyyyMMddHHmmss") + ".TDT";
                TDTFileFullName = Path.Combine(tdtheaderData.FileDirectory, TDTFileName);
                // Create truncates any existing file of the same name before writing.
                sw = new StreamWriter(new FileStream(TDTFileFullName, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);
                // AutoFlush sends each write through to the file as it happens.
                sw.AutoFlush = true;
            }


            /// <summary>
            /// Writes the header, then the histograms. On an exception it closes the writer and
            /// deletes the partial file, and the finally closes the writer in every case. The
            /// exception is not rethrown, so RecordHistograms' catch never sees it.
            /// </summary>
            public void WriteTDTFile(Dictionary<string, HistogramList> histograms, bool bPrefixFilter)
            {
                try
                {
                    WriteHeader();
                    WriteHistogram(histograms, bPrefixFilter);
                }
                catch (Exception)
                {
                    if (sw != null) sw.Close();
                    File.Delete(TDTFileFullName);
                }
                finally
                {
                    // Closing a StreamWriter that is already closed does not throw.
                    if (sw != null) sw.Close();
                }
            }

            #region """ write header"""
            /// <summary>
            /// Writes a version tag line and its value, then two label and value line pairs; the
            /// component is written with MetricPrefix in front.
            /// </summary>
            private void WriteHeader()
            {
                sw.WriteLine("[VersionDate]");
                sw.WriteLine(VersionDate);
                sw.WriteLine("[HeaderV5]SerialNum, Model,Component,IntervalStart,IntervalEnd");
                sw.WriteLine("{0},{1},{2},{3},{4}",
                    headerData.SerialNum,
                    headerData.Model,
                    headerData.MetricPrefix + headerData.Component,
                    headerData.IntervalStart.ToString(dateTimeFormat),
                    headerData.IntervalEnd.ToString(dateTimeFormat)
                    );
                // UTC bounds come first, and the local bounds are repeated after them.
                sw.WriteLine("[HeaderV5]IntervalUtcStart,IntervalUtcEnd,intervalLocalStart,intervalLocalEnd");
                sw.WriteLine("{0},{1},{2},{3}",
                    headerData.IntervalStartUTC.ToString(dateTimeFormat),
                    headerData.IntervalEndUTC.ToString(dateTimeFormat),
                    headerData.IntervalStart.ToString(dateTimeFormat),
                    headerData.IntervalEnd.ToString(dateTimeFormat)
                    );
            }


            #endregion

            #region """write histogram tdt file"""
            /// <summary>
            /// For each matching entry, writes one label row made of "[name] StartTime, EndTime,
            /// nrSamples, Average," followed by the bin headers, then one data row per daily
            /// histogram. An entry with no histograms writes nothing.
            /// </summary>
            private void WriteHistogram(Dictionary<string, HistogramList> histograms, bool bPrefixFilter)
            {
                // format: output each histogram values in a big line
                foreach (KeyValuePair<string, HistogramList> entry in histograms)
                {
                    // StartsWith(string) compares using the current culture; with bPrefixFilter
                    // false every entry is written.
                    if (bPrefixFilter && !(entry.Key.StartsWith(headerData.MetricPrefix)))
                        continue; // not this histograms file, skip
                    HistogramList histList = entry.Value;

                    if (histList.HistoList.Count > 0)
                    {
                        // Headers come from the first histogram; every histogram in a list is
                        // built from the same filter, so they share the same headers.
                        Histogram histo = (Histogram)(histList.HistoList[0]);
                        // MultiCountersHistogram entries cast to Histogram because the class
                        // derives from it.
                        sw.Write("[{0}] StartTime, EndTime, nrSamples, Average,", entry.Key);
                        foreach (string headerStr in histo.HistogramHeaders)
                        {
                            sw.Write("{0}, ", headerStr);
                        }

                        sw.WriteLine("");

                        foreach (object histObj in histList.HistoList)
                        {
                            Histogram hist = (Histogram)(histObj);
                            sw.Write("{0},{1},{2},{3:F3},", hist.StartTime.ToString(dateTimeFormat), hist.EndTime.ToString(dateTimeFormat), hist.nrSamples, hist.Average);
                            // For plain histograms these values are counts, and for two-counter
                            // histograms they are per-bin means of Y, each printed with three
                            // decimals.
                            for (int i = 0; i < hist.BinNums; i++)
                            {
                                sw.Write("{0:F3}, ", hist.HistogramValues[i]);
                            }
                            sw.WriteLine("");
                        }
                    }
                }


            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Header values shared between SampleScanner and TDTFile; as a struct it is copied on
        /// assignment and when passed as an argument.
        /// </summary>
        public struct HeaderData
        {
            public string FileDirectory;
            public string SerialNum;
            public string Model;
            public string Component;
            /// <summary>
            /// Placed in front of the component in both the file name and the header, and used as
            /// the histogram-name filter.
            /// </summary>
            public string MetricPrefix;
            public DateTime IntervalStart;
            public DateTime IntervalEnd;
            public DateTime IntervalStartUTC;
            public DateTime IntervalEndUTC;
        }
        #endregion
    }
}
