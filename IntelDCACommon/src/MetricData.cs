using System;
using System.Globalization;

namespace Intel.DCA.Common
{
    /// <summary>
    /// One sampled value: sval as text (never null), dval and ival the number it holds (0 for text
    /// that is none), pd the sample's PRIVATE_DATA (e.g. a process id).
    /// </summary>
    public class MetricData
    {
        public MetricsMap.metrics metric_id;
        public long ival;
        public double dval;
        public string sval;
        public long pd;

        internal MetricData(MetricsMap.metrics metricId, object text, object privateData)
        {
            metric_id = metricId;
            sval = Convert.ToString(text, CultureInfo.InvariantCulture);
            double.TryParse(sval, NumberStyles.Float, CultureInfo.InvariantCulture, out dval);
            if (!long.TryParse(sval, NumberStyles.Integer, CultureInfo.InvariantCulture, out ival))
            {
                ival = (long)dval;
            }
            pd = (privateData is DBNull) ? 0 : Convert.ToInt64(privateData, CultureInfo.InvariantCulture);
        }
    }
}
