using System;
using System.Data;
using Mono.Data.Sqlite;

namespace Intel.DCA.Common
{
    /// <summary>
    /// Queries shared by several analyzer tasks over the collector database.
    /// </summary>
    public class AnalyzerHelper
    {
        private static readonly AnalyzerHelper instance = new AnalyzerHelper();

        public static AnalyzerHelper Instance
        {
            get { return instance; }
        }

        // One row per foreground sample of the FGWND library (OS:FOREGROUND::NAME::, the PID in
        // private_data). It stays in the foreground until the next such sample of its session, or the
        // session's local close time. Window width and height (and the optional display name and size)
        // are the FGWND samples of the same time and PID; the desktop size is the latest
        // OS:FOREGROUND::DESKTOP_SURFACE:PIXEL: sample at or before it.
        private const string ForegroundQuery = @"
            with samples as (
                select c.SESSION_ID as session_id, c.MEASUREMENT_TIME as measurement_time, c.PRIVATE_DATA as pid,
                       i.INPUT_DESCRIPTION as input_description, c.VALUE as value
                from INPUT_LIBRARIES l
                inner join INPUTS i on l.ID_INPUT_LIBRARY = i.ID_INPUT_LIBRARY and l.SESSION_ID = i.SESSION_ID
                inner join COUNTERS_STRING_TIME_DATA c on i.ID_INPUT = c.ID_INPUT and i.SESSION_ID = c.SESSION_ID
                where l.NAME = 'FGWND'
                union all
                select c.SESSION_ID, c.MEASUREMENT_TIME, c.PRIVATE_DATA, i.INPUT_DESCRIPTION, c.VALUE
                from INPUT_LIBRARIES l
                inner join INPUTS i on l.ID_INPUT_LIBRARY = i.ID_INPUT_LIBRARY and l.SESSION_ID = i.SESSION_ID
                inner join COUNTERS_ULL_TIME_DATA c on i.ID_INPUT = c.ID_INPUT and i.SESSION_ID = c.SESSION_ID
                where l.NAME = 'FGWND'
            ),
            fg as (
                select session_id, measurement_time, pid,
                       max(case when input_description = 'OS:FOREGROUND::NAME::' then value end) as name,
                       max(case when input_description = 'OS:FOREGROUND::DISPLAY_NAME::' then value end) as display_name,
                       max(case when input_description = 'OS:FOREGROUND::WINDOW_WIDTH:PIXEL:' then value end) as width,
                       max(case when input_description = 'OS:FOREGROUND::WINDOW_HEIGHT:PIXEL:' then value end) as height,
                       max(case when input_description = 'OS:FOREGROUND::DISPLAY_SURFACE:PIXEL:' then value end) as display_size
                from samples
                where measurement_time >= @since
                group by session_id, measurement_time, pid
            )
            select datetime(f.measurement_time) as measurement_time,
                   cast(round((julianday(ifnull(
                       (select min(n.measurement_time) from fg n where n.session_id = f.session_id and n.name is not null and n.measurement_time > f.measurement_time),
                       (select max(m.VALUE) from DB_META_DATA m where m.SESSION_ID = f.session_id and m.KEY = 'CLOSE_TIME_LOCAL')))
                       - julianday(f.measurement_time)) * 86400000) as integer) as duration_millisecs,
                   cast(f.pid as text) as private_data,
                   f.name as ForegroundAppName,
                   ifnull(f.display_name, '') as DisplayName,
                   ifnull(f.width, 0) as Window_width,
                   ifnull(f.height, 0) as Window_height,
                   ifnull(f.width, 0) * ifnull(f.height, 0) as WindowPixelSize,
                   ifnull((select s.value from samples s where s.session_id = f.session_id and s.measurement_time <= f.measurement_time
                           and s.input_description = 'OS:FOREGROUND::DESKTOP_SURFACE:PIXEL:' order by s.measurement_time desc limit 1), 0) as DesktopSurfacePixel,
                   ifnull(f.display_size, 0) as DisplayPixelSize
            from fg f
            where f.name is not null
            order by f.measurement_time";

        /// <summary>
        /// The foreground applications since a time: measurement_time, duration_millisecs, private_data
        /// (the PID as text), ForegroundAppName, DisplayName, Window_width, Window_height,
        /// WindowPixelSize, DesktopSurfacePixel, DisplayPixelSize. Null when the database cannot be read;
        /// the failure is logged.
        /// </summary>
        public DataTable GetActiveForegroundProcess(DateTime since, string idcDatabaseFilename, SvcLogger logger)
        {
            using (DBQueryEngine engine = new DBQueryEngine())
            {
                try
                {
                    engine.InitDBConnection(idcDatabaseFilename, logger);
                    return engine.RetrieveTableData(ForegroundQuery, new SqliteParameter("@since", since.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)));
                }
                catch (Exception e)
                {
                    logger.Log(SvcLogger.LogLevel.ERROR, "Cannot read the foreground applications: " + e.Message);
                    return null;
                }
            }
        }
    }
}
