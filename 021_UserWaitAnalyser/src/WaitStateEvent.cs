/*
 * Record of one wait, holding its timestamp and length plus mean, min and max figures for CPU,
 * hard page faults, disk and network, captured once before the wait and once after it.
 */
using System;

namespace UserWaitAnalyser
{
    public class WaitStateEvent
    {
        public DateTime ts;
        /// <summary>
        /// Only the length is stored, so an end time has to come from ts plus this value.
        /// </summary>
        public double wait_msecs;

        // CPU
        public double before_cpuutil_mean;
        public double before_cpuutil_min;
        public double before_cpuutil_max;

        // Hard Pagefaults
        public double before_hardpf_mean;
        public double before_hardpf_min;
        public double before_hardpf_max;

        // Disk
        public double before_diskutil_mean;
        public double before_diskutil_min;
        public double before_diskutil_max;

        // Network
        public double before_networkutil_mean;
        public double before_netkworkutil_min;
        public double before_networkutil_max;

        // After Wait

        // CPU
        public double after_cpuutil_mean;
        /// <summary>
        /// The after-wait block repeats the before-wait layout field for field, so the two halves
        /// can be compared metric by metric.
        /// </summary>
        public double after_cpuutil_min;
        public double after_cpuutil_max;

        // Hard Pagefaults
        public double after_hardpf_mean;
        public double after_hardpf_min;
        public double after_hardpf_max;

        // Disk
        public double after_diskutil_mean;
        public double after_diskutil_min;
        public double after_diskutil_max;

        // Network
        public double after_networkutil_mean;
        public double after_netkworkutil_min;
        public double after_networkutil_max;
    }
}
