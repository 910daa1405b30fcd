/*
 * Builds a deferred query for the double-valued samples of one named input, in measurement order,
 * joined to INPUTS on input id and session.
 */
using System.Linq;

using Intel.DCA.DBAccessLayer.DbMainContext;

namespace Intel.DCA.DBAccessLayer
{
    #region DCADBCounterQuery Class
    /// <summary>
    /// The COUNTERS_DOUBLE_TIME_DATA rows of one input (INPUT_DESCRIPTION), in time order.
    /// </summary>
    public class DCADBCounterQuery
    {
        DCADataContext db;
        string input;

        public DCADBCounterQuery(DCADataContext db, string input)
        {
            this.db = db;
            this.input = input;
        }

        public DCADBCounterQueryResult ExecuteQuery()
        {
            // Both join keys are anonymous types whose member names and types must match, hence
            // the nullable casts on the INPUTS side. Nothing runs until Data is enumerated, so db
            // must still be open then.
            var rows = from c in db.COUNTERS_DOUBLE_TIME_DATA
                       join i in db.INPUTS on new { c.ID_INPUT, c.SESSION_ID } equals new { ID_INPUT = (int?)i.ID_INPUT, SESSION_ID = (long?)i.SESSION_ID }
                       where i.INPUT_DESCRIPTION == input
                       orderby c.MEASUREMENT_TIME
                       select (ICOUNTERS_TIME_DATA<double?>)c;
            return new DCADBCounterQueryResult { Data = rows };
        }
    }
    #endregion

    public class DCADBCounterQueryResult
    {
        public IQueryable<ICOUNTERS_TIME_DATA<double?>> Data { get; set; }
    }
}
