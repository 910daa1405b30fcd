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
    }
}
