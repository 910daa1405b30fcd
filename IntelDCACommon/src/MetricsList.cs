/*
 * Collects the distinct metrics that a caller wants read, kept in the order they were first added.
 * Each public method adds a fixed group of metrics. The private Add skips any metric that is
 * already in the list, so groups that overlap can be combined in any order. Add_DBSessionData adds
 * no metric; it only sets the session flag.
 */
using System.Collections.Generic;

namespace Intel.DCA.Common
{
    /// <summary>
    /// The metrics that DIRECT_DB_ACCESS.GetSampleData reads, added in groups.
    /// </summary>
    public class MetricsList
    {
        internal readonly List<MetricsMap.metrics> Metrics = new List<MetricsMap.metrics>();

        /// <summary>
        /// Set by Add_DBSessionData: only samples of the sessions whose open and close times
        /// (UTC and local) DB_META_DATA holds.
        /// </summary>
        internal bool SessionsWithMetaDataOnly { get; private set; }

        public void Add_DynamicBattery()
        {
            Add(MetricsMap.metrics.BATT_REMAINING_TIME, MetricsMap.metrics.BATT_CHG, MetricsMap.metrics.OS_RESUME,
                MetricsMap.metrics.OS_SUSPEND, MetricsMap.metrics.POWER_SOURCE);
        }

        public void Add_MouseUxIconState()
        {
            Add(MetricsMap.metrics.mouse_icon_state, MetricsMap.metrics.mouse_icon_state_code);
        }

        public void Add_ForgroundApp()
        {
            Add(MetricsMap.metrics.fgapp);
        }

        public void Add_SystemPowerStat()
        {
            Add(MetricsMap.metrics.OS_RESUME, MetricsMap.metrics.OS_SUSPEND);
        }

        public void Add_PerfmonCounters()
        {
            Add(MetricsMap.metrics.processor_time_utilization, MetricsMap.metrics.pagefault_rate,
                MetricsMap.metrics.disk_idle_time, MetricsMap.metrics.network_bytes_total_perSec);
        }

        public void Add_UserEventData()
        {
            Add(MetricsMap.metrics.mouse_button_pressed, MetricsMap.metrics.mouse_cursor_speed);
        }

        /// <summary>
        /// This leaves Metrics unchanged. Nothing in this class clears the flag afterwards.
        /// </summary>
        public void Add_DBSessionData()
        {
            SessionsWithMetaDataOnly = true;
        }

        /// <summary>
        /// For example, Add_DynamicBattery followed by Add_SystemPowerStat keeps OS_RESUME and
        /// OS_SUSPEND once each, at indexes 2 and 3, because the second call finds both already
        /// present.
        /// </summary>
        private void Add(params MetricsMap.metrics[] metrics)
        {
            foreach (MetricsMap.metrics metric in metrics)
            {
                if (!Metrics.Contains(metric))
                {
                    Metrics.Add(metric);
                }
            }
        }
    }
}
