using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace Analyzer
{
    // Rows of the database that DB_LOADER writes: the input libraries and inputs of the key file,
    // and the samples of the .da5 files by value type.

    public class INPUT_LIBRARIES
    {
        public int ID_INPUT_LIBRARY;
        public string NAME;
        public string FILE_NAME;
        public string VERSION;
        public string GUID;
        public DateTime LOAD_TIME_UTC;
        public DateTime UNLOAD_TIME_UTC;
        public int DYNAMIC;
    }

    public class INPUT
    {
        public int ID_INPUT;
        public int ID_INPUT_LIBRARY;
        public int ID_BLOB_INPUT;
        public int INDEX_IN_BLOB;
        public string INPUT_NAME;
        public string INPUT_DESCRIPTION;
        /// <summary>
        /// 1 integer, 3 string, 4 double; 0 while no sample was stored.
        /// </summary>
        public int INPUT_TYPE;
        public string GUID;
    }

    /// <summary>
    /// A sample of one input; the three tables differ only in the type of VALUE.
    /// </summary>
    public class COUNTERS_TIME_DATA<T>
    {
        public int ID_INPUT;
        public T VALUE;
        public DateTime TIME_STAMP_LOCAL;
        public DateTime TIME_STAMP_UTC;
        public double TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
        public long TIME_STAMP_IN_SAMPLES;
        public DateTime MEASUREMENT_TIME_UTC;
    }

    public class COUNTERS_ULL_TIME_DATA : COUNTERS_TIME_DATA<ulong>
    {
    }

    public class COUNTERS_DOUBLE_TIME_DATA : COUNTERS_TIME_DATA<double>
    {
    }

    public class COUNTERS_STRING_TIME_DATA : COUNTERS_TIME_DATA<string>
    {
    }

    /// <summary>
    /// Loads the inputs of the key file and the samples of the interval's .da5 files into the
    /// SQLite database db_inputs.sqlite of the data folder, which each analysis writes anew (the
    /// ids are numbered from 1 per analysis).
    /// </summary>
    public class DB_LOADER
    {
        internal const string DB_FILE_NAME = "db_inputs.sqlite";

        private const string CounterColumns = "TIME_STAMP_LOCAL DATETIME, TIME_STAMP_UTC DATETIME, TIME_STAMP_IN_ELAPSED_TIME_IN_MS DOUBLE, " +
            "TIME_STAMP_IN_SAMPLES BIGINT, MEASUREMENT_TIME_UTC DATETIME, ID_INPUT INT, VALUE ";

        private static readonly string[] Tables = {
            "CREATE TABLE INPUT_LIBRARIES (ID_INPUT_LIBRARY INT PRIMARY KEY, NAME TEXT, FILE_NAME TEXT, VERSION TEXT, GUID TEXT, " +
                "LOAD_TIME_UTC DATETIME, UNLOAD_TIME_UTC DATETIME, DYNAMIC INT)",
            "CREATE TABLE INPUTS (ID_INPUT INT PRIMARY KEY, ID_INPUT_LIBRARY INT, ID_BLOB_INPUT INT, INDEX_IN_BLOB INT, INPUT_NAME TEXT, " +
                "INPUT_DESCRIPTION TEXT, INPUT_TYPE INT, GUID TEXT)",
            "CREATE TABLE COUNTERS_ULL_TIME_DATA (" + CounterColumns + "BIGINT)",
            "CREATE TABLE COUNTERS_DOUBLE_TIME_DATA (" + CounterColumns + "DOUBLE)",
            "CREATE TABLE COUNTERS_STRING_TIME_DATA (" + CounterColumns + "TEXT)" };

        public List<INPUT_LIBRARIES> input_libraries = new List<INPUT_LIBRARIES>();
        public List<INPUT> inputs = new List<INPUT>();
        public List<COUNTERS_ULL_TIME_DATA> counters_ull = new List<COUNTERS_ULL_TIME_DATA>();
        public List<COUNTERS_DOUBLE_TIME_DATA> counters_double = new List<COUNTERS_DOUBLE_TIME_DATA>();
        public List<COUNTERS_STRING_TIME_DATA> counters_string = new List<COUNTERS_STRING_TIME_DATA>();

        /// <summary>
        /// Failures are logged; the analysis goes on without the database.
        /// </summary>
        public void Insert_db_inputs(string Directory)
        {
            // SQLite opens the file itself, so the name is built with this system's separator.
            string dbFile = Path.Combine(Directory, DB_FILE_NAME);
            try
            {
                if (File.Exists(dbFile))
                    File.Delete(dbFile);
                using (SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString()))
                {
                    connection.Open();
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        foreach (string table in Tables)
                            Execute(connection, table, null);
                        foreach (INPUT_LIBRARIES l in input_libraries)
                            Execute(connection, "INSERT INTO INPUT_LIBRARIES VALUES (@0, @1, @2, @3, @4, @5, @6, @7)",
                                l.ID_INPUT_LIBRARY, l.NAME, l.FILE_NAME, l.VERSION, l.GUID, l.LOAD_TIME_UTC, l.UNLOAD_TIME_UTC, l.DYNAMIC);
                        foreach (INPUT i in inputs)
                            Execute(connection, "INSERT INTO INPUTS VALUES (@0, @1, @2, @3, @4, @5, @6, @7)",
                                i.ID_INPUT, i.ID_INPUT_LIBRARY, i.ID_BLOB_INPUT, i.INDEX_IN_BLOB, i.INPUT_NAME, i.INPUT_DESCRIPTION, i.INPUT_TYPE, i.GUID);
                        // SQLite integers are signed: an unsigned value above 2^63 is stored as its
                        // two's complement.
                        InsertCounters(connection, "COUNTERS_ULL_TIME_DATA", counters_ull, v => unchecked((long)v));
                        InsertCounters(connection, "COUNTERS_DOUBLE_TIME_DATA", counters_double, v => v);
                        InsertCounters(connection, "COUNTERS_STRING_TIME_DATA", counters_string, v => v);
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Could not load the samples into " + dbFile + ": " + e.Message);
            }
        }

        private static void InsertCounters<T>(SqliteConnection connection, string table, IEnumerable<COUNTERS_TIME_DATA<T>> rows, Func<T, object> value)
        {
            foreach (COUNTERS_TIME_DATA<T> c in rows)
                Execute(connection, "INSERT INTO " + table + " VALUES (@0, @1, @2, @3, @4, @5, @6)", c.TIME_STAMP_LOCAL, c.TIME_STAMP_UTC,
                    c.TIME_STAMP_IN_ELAPSED_TIME_IN_MS, c.TIME_STAMP_IN_SAMPLES, c.MEASUREMENT_TIME_UTC, c.ID_INPUT, value(c.VALUE));
        }

        private static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                if (values != null)
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
