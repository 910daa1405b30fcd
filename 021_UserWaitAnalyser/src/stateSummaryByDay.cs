/*
 * Holds a date with total wait, app-start and other times, as plain public fields.
 */
using System;

namespace UserWaitAnalyser
{
    public class stateSummaryByDay
    {
        public DateTime dt;
        public Double total_wait_time_secs;
        public Double total_appstart_time_secs;
        public Double total_other_time_secs;
    }
}
