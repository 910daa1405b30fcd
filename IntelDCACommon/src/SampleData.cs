/*
 * Holds the metrics read at one measurement time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Intel.DCA.Common
{
    /// <summary>
    /// The metrics sampled at one measurement time.
    /// </summary>
    public class SampleData
    {
        internal SampleData(DateTime measurementTime)
        {
            MEASUREMENT_TIMESTAMP = measurementTime;
            Metrics = new List<MetricData>();
        }

        public DateTime MEASUREMENT_TIMESTAMP { get; private set; }

        public List<MetricData> Metrics { get; private set; }

        public IEnumerable<MetricData> GetMetricsById(MetricsMap.metrics id)
        {
            // Where is evaluated lazily, so enumerating the result later also sees metrics added
            // to Metrics afterwards.
            return Metrics.Where(metric => metric.metric_id == id);
        }
    }
}
