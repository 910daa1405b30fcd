/*
 * Builds per-day totals of wifi interface states from the raw sample files and writes them as a
 * report of bracketed sections. ComputeSummaries fills the times list with one entry per date and
 * state and then sorts it. SaveSummaries writes that list after a version section and a header
 * section, so it reports states only once ComputeSummaries has run. Summary files are skipped, and
 * entries from repeated ComputeSummaries calls add up in the same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Analyzer
{
    /// <summary>
    /// The wifi V5 TDT: per day, how many state samples and how many seconds the wifi interface
    /// spent in each state.
    /// </summary>
    public class WifiSummary
    {
        /// <summary>
        /// One report row: the number of samples and the seconds credited to one state on one
        /// calendar date.
        /// </summary>
        private class StateTime : IComparable<StateTime>
        {
            internal DateTime Date;
            internal WifiState.States State;
            internal int nrSamples;
            internal double Seconds;

            public int CompareTo(StateTime other)
            {
                // Orders by date, then by the declaration order of the States enum, so each day's
                // states are listed in that order.
                return Date != other.Date ? Date.CompareTo(other.Date) : State.CompareTo(other.State);
            }
        }

        /// <summary>
        /// Holds at most one entry per date and state pair, because ComputeSummaries looks each
        /// pair up with Find before adding it.
        /// </summary>
        private List<StateTime> times = new List<StateTime>();

        /// <summary>
        /// A state lasts until the next state sample of its file, the last one until the file's
        /// last sample. Returns the time of the last sample of all raw files (MinValue with none).
        /// </summary>
        internal DateTime ComputeSummaries(List<Interval.filesamples_t> filesamples, Interval.dtConfigInfo cfg)
        {
            DateTime lastSample = DateTime.MinValue;
            foreach (Interval.filesamples_t file in filesamples)
            {
                if (file.file_is_summary)
                    continue;
                // current is the state that has been open since the time in since. Each file
                // starts with no open state, so time never carries over from one file to the next.
                StateTime current = null;
                DateTime since = DateTime.MinValue;
                DateTime sampleTime = DateTime.MinValue;
                foreach (Interval.Sample sample in file.samples)
                {
                    // Updated for every sample, with or without wifi values, so after the loop it
                    // holds the time of the file's last sample.
                    sampleTime = file.starttime.AddSeconds(sample.timestamp);
                    if (sample.wifi_ctrvals == null)
                        continue;
                    foreach (Interval.wifi_ctrSample ws in sample.wifi_ctrvals)
                    {
                        if (ws.wifiType != Interval.wifiSampleTypes.wifiState)
                            continue;
                        // Closes the previous state. For example, connected at 10:00 followed by
                        // idle at 10:05 adds 300 seconds to connected.
                        if (current != null)
                            current.Seconds += (sampleTime - since).TotalSeconds;
                        WifiState.States state = (WifiState.States)ws.val;
                        // The entry is chosen by the date of the state change, so a state that
                        // stays open across midnight is credited in full to the day it began.
                        current = times.Find(t => t.Date == sampleTime.Date && t.State == state);
                        if (current == null)
                        {
                            current = new StateTime { Date = sampleTime.Date, State = state };
                            times.Add(current);
                        }
                        current.nrSamples++;
                        since = sampleTime;
                    }
                }
                // The last state runs until the file's final sample. For example, idle from 10:05
                // with a last sample at 10:20 adds 900 seconds.
                if (current != null)
                    current.Seconds += (sampleTime - since).TotalSeconds;
                // A file without samples leaves sampleTime at MinValue, so it cannot raise
                // lastSample.
                if (sampleTime > lastSample)
                    lastSample = sampleTime;
            }
            times.Sort();
            return lastSample;
        }

        /// <summary>
        /// Writes WifiFileName into the upload folder of the data folder.
        /// </summary>
        public void SaveSummaries(Interval.dtConfigInfo DtConfig, Interval.dtSysInfo MySysInfo, DateTime IntervalStart, DateTime IntervalEnd)
        {
            // Overwrites any existing file because append is false; rows are written in the order
            // that Sort left them.
            using (StreamWriter sw = new StreamWriter(DtScpWifiConfigSetup.UploadPath(DtConfig.DirName, DtConfig.WifiFileName), false, Encoding.UTF8))
            {
                sw.WriteLine("[VersionDate]");
                sw.WriteLine(DtConfig.VersionDate.ToString(Interval.AnalyzerStandardDateTimeFormat));
                sw.WriteLine("[Header]");
                sw.WriteLine("Num,Model,IntervalStart,IntervalEnd");
                sw.WriteLine("{0},{1},{2},{3}", MySysInfo.SerialNum, MySysInfo.Model,
                    IntervalStart.ToString(Interval.AnalyzerStandardDateTimeFormat), IntervalEnd.ToString(Interval.AnalyzerStandardDateTimeFormat));
                sw.WriteLine("[WifiStates]");
                sw.WriteLine("Date,State,nrSamples,Seconds");
                foreach (StateTime t in times)
                    sw.WriteLine("{0},{1},{2},{3}", t.Date.ToString(Interval.AnalyzerStandardDateFormat), t.State, t.nrSamples, t.Seconds);
            }
        }
    }
}
