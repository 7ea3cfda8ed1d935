/*
 * Makes a small collector database as the analyzer tasks read it: db_meta_data with the sessions'
 * OPEN/CLOSE times, input_libraries, inputs, and the ULL, STRING and DOUBLE counter tables.
 * Measurement times are local times (as the collector writes them), stored as
 * 'yyyy-MM-dd HH:mm:ss.fff' text. The Add* methods for one task's inputs live in
 * CollectorDbBuilder.<Task>.cs files.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder : IDisposable
    {
        /// <summary>
        /// AddCounter accepts only these three names, which keeps the table name it concatenates
        /// into SQL limited to known values.
        /// </summary>
        public const string UllTable = "counters_ULL_TIME_DATA";
        public const string StringTable = "counters_STRING_TIME_DATA";
        public const string DoubleTable = "counters_DOUBLE_TIME_DATA";

        /// <summary>Local time = UTC + this offset, unless a session names its own.</summary>
        public static readonly TimeSpan DefaultLocalOffset = TimeSpan.FromHours(2);

        private readonly SQLiteConnection _connection;
        /// <summary>
        /// Library IDs keyed by "session|library", so a library is inserted once per session and
        /// the same name in two sessions gets two IDs.
        /// </summary>
        private readonly Dictionary<string, long> _libraries = new Dictionary<string, long>();
        /// <summary>
        /// Input IDs keyed by "session|library|description"; both maps and both next-ID counters
        /// belong to this builder instance and are not read back from the database.
        /// </summary>
        private readonly Dictionary<string, long> _inputs = new Dictionary<string, long>();
        private long _nextLibraryId = 1;
        private long _nextInputId = 1;

        public string DbPath { get; private set; }

        /// <summary>
        /// Opens one connection for the builder's lifetime and creates the six tables only where
        /// they are missing, so the constructor also works on an existing file.
        /// </summary>
        public CollectorDbBuilder(string dbPath)
        {
            DbPath = dbPath;
            _connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dbPath }.ConnectionString);
            _connection.Open();
            // VALUE is int, text or float by table; SQLite's integer storage holds the full 64-bit
            // range of the long values AddUll passes.
            Execute(@"create table if not exists db_meta_data (session_id int, key text, value text);
                create table if not exists input_libraries (ID_INPUT_LIBRARY int, SESSION_ID int, NAME text);
                create table if not exists inputs (ID_INPUT int, ID_INPUT_LIBRARY int, SESSION_ID int, INPUT_DESCRIPTION text);
                create table if not exists counters_ULL_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE int);
                create table if not exists counters_STRING_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE text);
                create table if not exists counters_DOUBLE_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE float);");
        }

        /// <summary>
        /// Second-precision text used for the session OPEN/CLOSE metadata; counter measurement
        /// times use TextMs instead.
        /// </summary>
        public static string Text(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string TextMs(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>A session with all four OPEN/CLOSE keys (local = UTC + offset).</summary>
        public CollectorDbBuilder AddSession(int sessionId, DateTime openUtc, DateTime closeUtc, TimeSpan? localOffset = null)
        {
            // Example with the default offset of 2 hours: an openUtc of 08:00 gives an
            // OPEN_TIME_LOCAL of 10:00, and a closeUtc of 23:30 gives a CLOSE_TIME_LOCAL of 01:30
            // on the next day.
            TimeSpan offset = localOffset ?? DefaultLocalOffset;
            AddMetaData(sessionId, "OPEN_TIME_UTC", Text(openUtc));
            AddMetaData(sessionId, "CLOSE_TIME_UTC", Text(closeUtc));
            AddMetaData(sessionId, "OPEN_TIME_LOCAL", Text(openUtc + offset));
            AddMetaData(sessionId, "CLOSE_TIME_LOCAL", Text(closeUtc + offset));
            return this;
        }

        public CollectorDbBuilder AddMetaData(int sessionId, string key, string value)
        {
            Execute("insert into db_meta_data (session_id, key, value) values (?, ?, ?)", sessionId, key, value);
            return this;
        }

        /// <summary>The ID_INPUT of (session, library, description), made on first use.</summary>
        public long Input(int sessionId, string library, string description)
        {
            // The library row is looked up or made first because the inputs row needs its ID; a
            // new builder hands out 1 to its first library and 1 to its first input.
            string libraryKey = sessionId + "|" + library;
            long libraryId;
            if (!_libraries.TryGetValue(libraryKey, out libraryId))
            {
                libraryId = _nextLibraryId++;
                _libraries[libraryKey] = libraryId;
                Execute("insert into input_libraries (ID_INPUT_LIBRARY, SESSION_ID, NAME) values (?, ?, ?)", libraryId, sessionId, library);
            }
            // The input key extends the library key, so the same description under another library
            // or session gets a separate input.
            string inputKey = libraryKey + "|" + description;
            long inputId;
            if (!_inputs.TryGetValue(inputKey, out inputId))
            {
                inputId = _nextInputId++;
                _inputs[inputKey] = inputId;
                Execute("insert into inputs (ID_INPUT, ID_INPUT_LIBRARY, SESSION_ID, INPUT_DESCRIPTION) values (?, ?, ?, ?)", inputId, libraryId, sessionId, description);
            }
            return inputId;
        }

        public CollectorDbBuilder AddCounter(string table, int sessionId, string library, string description, DateTime localTime, object value, string privateData = null)
        {
            // Checked before Input, so an unknown table name neither creates library or input rows
            // nor reaches the SQL text.
            if (table != UllTable && table != StringTable && table != DoubleTable)
            {
                throw new ArgumentException("unknown counter table " + table);
            }
            long inputId = Input(sessionId, library, description);
            // The measurement time goes in as millisecond text, and a null privateData reaches the
            // column as SQL NULL through Execute.
            Execute("insert into " + table + " (ID_INPUT, SESSION_ID, MEASUREMENT_TIME, PRIVATE_DATA, VALUE) values (?, ?, ?, ?, ?)",
                inputId, sessionId, TextMs(localTime), privateData, value);
            return this;
        }

        /// <summary>
        /// The typed wrappers fix both table and value type, so a long always lands in ULL, a
        /// string in STRING and a double in DOUBLE.
        /// </summary>
        public CollectorDbBuilder AddUll(int sessionId, string library, string description, DateTime localTime, long value, string privateData = null)
        {
            return AddCounter(UllTable, sessionId, library, description, localTime, value, privateData);
        }

        public CollectorDbBuilder AddString(int sessionId, string library, string description, DateTime localTime, string value, string privateData = null)
        {
            return AddCounter(StringTable, sessionId, library, description, localTime, value, privateData);
        }

        public CollectorDbBuilder AddDouble(int sessionId, string library, string description, DateTime localTime, double value, string privateData = null)
        {
            return AddCounter(DoubleTable, sessionId, library, description, localTime, value, privateData);
        }

        /// <summary>Runs SQL whose ? placeholders take the values in order.</summary>
        public void Execute(string sql, params object[] values)
        {
            // Parameters are added without names, so they bind to the ? placeholders by position;
            // the number of values must match the number of placeholders.
            using (var command = new SQLiteCommand(sql, _connection))
            {
                foreach (object value in values)
                {
                    // A null value is turned into DBNull.Value so the column receives SQL NULL.
                    command.Parameters.Add(new SQLiteParameter { Value = value ?? DBNull.Value });
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Disposing closes the connection only; the database file stays at DbPath for the tests to
        /// use.
        /// </summary>
        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
