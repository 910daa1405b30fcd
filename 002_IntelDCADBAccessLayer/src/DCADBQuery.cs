/*
 * Reads the samples of several named inputs and the open and close times of each collector
 * session. ExecuteQuery returns two deferred sample queries, one per counter table, both built by
 * the generic Samples method, plus a sessions dictionary that is filled at once. A sample's
 * SessionId is the key for looking up its session. The sample queries run only when they are
 * enumerated, so the data context must still be open then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Intel.DCA.DBAccessLayer.DbMainContext;

namespace Intel.DCA.DBAccessLayer
{
    #region DCADBQuery Class
    /// <summary>
    /// The samples of the named inputs (INPUT_DESCRIPTION) in time order, by value type, with the
    /// sessions of the database.
    /// </summary>
    public class DCADBQuery
    {
        DCADataContext db;
        string[] inputs;

        public DCADBQuery(DCADataContext db, string[] inputs)
        {
            this.db = db;
            this.inputs = inputs;
        }

        public DCADBQueryResult ExecuteQuery()
        {
            return new DCADBQueryResult
            {
                DoubleData = Samples(db.COUNTERS_DOUBLE_TIME_DATA),
                UnsignedLongData = Samples(db.COUNTERS_ULL_TIME_DATA),
                Sessions = Sessions()
            };
        }

        /// <summary>
        /// Used for both value types: a row is kept when its input description is one of inputs,
        /// and it is joined to INPUTS on input id and session.
        /// </summary>
        IQueryable<Data<T>> Samples<T>(IQueryable<ICOUNTERS_TIME_DATA<T>> counters)
        {
            return from c in counters
                   join i in db.INPUTS on new { c.ID_INPUT, c.SESSION_ID } equals new { ID_INPUT = (int?)i.ID_INPUT, SESSION_ID = (long?)i.SESSION_ID }
                   where inputs.Contains(i.INPUT_DESCRIPTION) && c.MEASUREMENT_TIME != null
                   orderby c.MEASUREMENT_TIME
                   select new Data<T>
                   {
                       // Rows with a null MEASUREMENT_TIME are filtered out above, so reading
                       // Value here cannot fail on a null.
                       MeasurementTime = c.MEASUREMENT_TIME.Value,
                       Description = i.INPUT_DESCRIPTION,
                       Value = c.VALUE,
                       SessionId = i.SESSION_ID
                   };
        }

        // Each session's interval from its OPEN/CLOSE_TIME_UTC/LOCAL keys in DB_META_DATA
        Dictionary<long, Session> Sessions()
        {
            // ToDictionary runs the query immediately. Metadata rows without a session id are
            // dropped, and each remaining session id gives one Session.
            return db.DB_META_DATA.Where(m => m.SESSION_ID != null)
                     .GroupBy(m => m.SESSION_ID.Value)
                     .ToDictionary(g => g.Key, g => new Session
                     {
                         OpenTimeUTC = Time(g, "OPEN_TIME_UTC"),
                         CloseTimeUTC = Time(g, "CLOSE_TIME_UTC"),
                         OpenTimeLocal = Time(g, "OPEN_TIME_LOCAL"),
                         CloseTimeLocal = Time(g, "CLOSE_TIME_LOCAL")
                     });
        }

        static DateTime Time(IEnumerable<DB_META_DATA> meta, string key)
        {
            // If a session has several rows with the key, FirstOrDefault takes one of them. A
            // missing key gives default(DateTime), which is DateTime.MinValue, and a value that
            // does not parse throws FormatException.
            string value = meta.Where(m => m.KEY == key).Select(m => m.VALUE).FirstOrDefault();
            return (value == null) ? default(DateTime) : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }
    }
    #endregion

    public class DCADBQueryResult
    {
        public IQueryable<Data<double?>> DoubleData { get; set; }
        public IQueryable<Data<long?>> UnsignedLongData { get; set; }
        public Dictionary<long, Session> Sessions { get; set; }
    }

    /// <summary>
    /// One sample of an input.
    /// </summary>
    public class Data<T>
    {
        public DateTime MeasurementTime { get; set; }
        public string Description { get; set; }
        public T Value { get; set; }
        public long SessionId { get; set; }
    }

    /// <summary>
    /// The interval of one collector session.
    /// </summary>
    public class Session
    {
        public DateTime OpenTimeUTC { get; set; }
        public DateTime CloseTimeUTC { get; set; }
        public DateTime OpenTimeLocal { get; set; }
        public DateTime CloseTimeLocal { get; set; }
    }
}
