/*
 * Holds paired local and UTC start and end times as four public fields.
 */
using System;

namespace UserWaitAnalyser
{
    class HeaderV5
    {
        public DateTime Local_start_time;
        public DateTime Local_end_time;
        public DateTime Utc_start_time;
        public DateTime Utc_end_time;
    }
}
