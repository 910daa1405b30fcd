namespace Intel.DCA.Common
{
    /// <summary>
    /// A daily histogram of one metric for DBQueryEngine.RetrieveHistogram: HistBins holds the lower
    /// edge of each bin (bin i counts HistBins[i] &lt;= value &lt; HistBins[i + 1], the last bin is
    /// open-ended); the bin columns are named BinLabel + index.
    /// </summary>
    public class HistogramStats
    {
        public HistogramStats(uint numBins) : this(numBins, "bin")
        {
        }

        public HistogramStats(uint numBins, string binLabel)
        {
            HistBins = new double[numBins];
            BinLabel = binLabel;
        }

        public double HistogramMax { get; set; }

        public double HistogramMin { get; set; }

        public string MetricName { get; set; }

        public double[] HistBins { get; private set; }

        public string BinLabel { get; private set; }

        public bool IncludeHistMin { get; set; } = true;

        public bool IncludeHistMax { get; set; } = true;

        public bool IncludeMetricName { get; set; } = true;
    }
}
