using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Intel.DCA.DBAccessLayer
{
    #region Histogram Class
    /// <summary>
    /// Counts of values per bin. The bins are ascending lower edges: a value falls in the last bin whose
    /// edge it reaches, the last bin is open upwards, values below the first edge are not counted.
    /// </summary>
    public class Histogram<T> where T : IComparable<T>
    {
        T[] bins;
        int[] counts;

        public Histogram(IEnumerable<T> values, T[] bins)
        {
            this.bins = bins;
            counts = new int[bins.Length];
            foreach (T value in values)
            {
                int i = bins.Length - 1;
                while (i >= 0 && value.CompareTo(bins[i]) < 0)
                {
                    i--;
                }
                if (i >= 0)
                {
                    counts[i]++;
                }
            }
        }

        public string ReportHeaders()
        {
            return string.Join(DCADBHelper.Delimeter, bins.Select(b => "bin_" + Convert.ToString(b, CultureInfo.InvariantCulture)));
        }

        public string Report()
        {
            return string.Join(DCADBHelper.Delimeter, counts);
        }
    }
    #endregion

    /// <summary>
    /// How often each value occurs.
    /// </summary>
    public class Frequency<T> : Dictionary<T, int>
    {
    }

    /// <summary>
    /// A summary that gives one report row and the names of its fields.
    /// </summary>
    public interface ISummaryReport
    {
        string Report();
        string ReportHeaders();
    }
}
