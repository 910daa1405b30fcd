using System;

namespace Intel.DCA.DBAccessLayer.DbMainContext
{
    /// <summary>
    ///     Defines a common interface for all COUNTERS_*_TIME_DATA tables of type T
    /// </summary>
    public interface ICOUNTERS_TIME_DATA<T>
    {
        double? TIME_STAMP_IN_ELAPSED_TIME_IN_MS { get; set; }
        DateTime? MEASUREMENT_TIME { get; set; }
        int? ID_INPUT { get; set; }
        T VALUE { get; set; }
        long? PRIVATE_DATA { get; set; }
        long? SESSION_ID { get; set; }
    }
}
