using System;

namespace Analyzer
{
    /// <summary>
    /// The time span of one sample or summary file, or of a requested interval.
    /// </summary>
    public struct SampleTime
    {
        public string pathname;
        public bool file_is_summary;
        public DateTime StartTime;
        public DateTime EndTime;

        public void SetSampleTime(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        /// <summary>
        /// Spans that only touch at one end share no time.
        /// </summary>
        public bool Disjoint(SampleTime other)
        {
            return other.EndTime <= StartTime || other.StartTime >= EndTime;
        }

        public bool Contains(SampleTime other)
        {
            return StartTime <= other.StartTime && other.EndTime <= EndTime;
        }
    }
}
