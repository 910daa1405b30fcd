namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    /// <summary>
    /// Fields are unvalidated, so callers must supply in-range date parts.
    /// </summary>
    public class DateTimeGroupByParam
    {
        public string Input;
        public int Year;
        public int Month;
        public int Day;
        public int Hour;

        // GroupBy keys compare by their fields, so the samples of one input and day or hour form one group.
        public override bool Equals(object obj)
        {
            var other = obj as DateTimeGroupByParam;
            return other != null && Input == other.Input && Year == other.Year && Month == other.Month && Day == other.Day && Hour == other.Hour;
        }

        public override int GetHashCode()
        {
            return (Input ?? "").GetHashCode() ^ (((Year * 13 + Month) * 32 + Day) * 24 + Hour);
        }
    }
}
