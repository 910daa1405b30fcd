/*
 * Names each sampled metric and maps it to the INPUT_DESCRIPTION text of the collector input that
 * holds its samples. Inputs has one entry for each of the fourteen enum members.
 */
using System.Collections.Generic;

namespace Intel.DCA.Common
{
    /// <summary>
    /// The sampled metrics that tasks read through DIRECT_DB_ACCESS, and the collector input
    /// (INPUT_DESCRIPTION, a LIKE pattern where a metric has one input per instance) that holds each.
    /// </summary>
    public class MetricsMap
    {
        /// <summary>
        /// A member added here without a matching Inputs entry has no input text to look up.
        /// </summary>
        public enum metrics
        {
            BATT_REMAINING_TIME,
            BATT_CHG,
            OS_RESUME,
            OS_SUSPEND,
            POWER_SOURCE,
            mouse_icon_state,
            mouse_icon_state_code,
            mouse_button_pressed,
            mouse_cursor_speed,
            fgapp,
            processor_time_utilization,
            pagefault_rate,
            disk_idle_time,
            network_bytes_total_perSec
        }

        /// <summary>
        /// Only the network_bytes_total_perSec text ends in %, the LIKE wildcard, so it can match
        /// one input per instance. Every other text, including the two ending in _Total, contains
        /// no wildcard, so a LIKE comparison with it matches only that exact text.
        /// </summary>
        internal static readonly Dictionary<metrics, string> Inputs = new Dictionary<metrics, string>
        {
            { metrics.BATT_REMAINING_TIME, "ACPI-BATTERY:::REMAINING_TIME:s:" },
            { metrics.BATT_CHG, "ACPI-BATTERY:::CHARGE:%:" },
            { metrics.POWER_SOURCE, "ACPI-BATTERY:::POWER_SOURCE::" },
            { metrics.OS_RESUME, "OS:::SSTATE_UP::" },
            { metrics.OS_SUSPEND, "OS:::SSTATE_DOWN::" },
            { metrics.mouse_icon_state, "UX:MOUSE::ICON_STATE::" },
            { metrics.mouse_icon_state_code, "UX:MOUSE::ICON_STATE_CODE::" },
            { metrics.mouse_button_pressed, "USER:MOUSE::BUTTON_PRESSED::" },
            { metrics.mouse_cursor_speed, "USER:MOUSE::CURSOR_SPEED::" },
            { metrics.fgapp, "OS:FOREGROUND::NAME::" },
            { metrics.processor_time_utilization, "OS:PROCESSOR::% PROCESSOR TIME::_Total" },
            { metrics.pagefault_rate, "OS:MEMORY::PAGE FAULTS/SEC::" },
            { metrics.disk_idle_time, "OS:PHYSICALDISK::% IDLE TIME::_Total" },
            { metrics.network_bytes_total_perSec, "OS:NETWORK INTERFACE::BYTES TOTAL/SEC::%" }
        };
    }
}
