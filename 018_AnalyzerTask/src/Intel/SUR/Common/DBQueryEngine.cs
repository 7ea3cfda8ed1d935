/*
 * The analyzers' access to SQLite databases (the collector's database and the tasks' own .atldb
 * files). One engine holds one connection: InitDBConnection opens or creates the file, RunQuery
 * executes SQL and throws on an error, RetrieveTableData reads a result into a DataTable (null on
 * an error), and the report writers put each row on one line, prefix first, fields joined by
 * \x01. GetV8RowHeader and GetdbOpenCloseTimeUTC read the analysis interval from db_meta_data:
 * it runs from the earliest OPEN_TIME_UTC to the latest CLOSE_TIME_UTC over the sessions, with
 * the local times of the sessions that own those two values (as the tasks' analysis_interval).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;

namespace Intel.SUR.Common
{
    public class DBQueryEngine : IDisposable
    {
        public const char DefaultDelimiter = '\x0001';
        private const string ReportFileExtension = ".V8";

        private const string AnalysisIntervalQuery = @"
            with s as (
                select session_id,
                    max(case when key = 'OPEN_TIME_UTC' then value end) as open_utc,
                    max(case when key = 'CLOSE_TIME_UTC' then value end) as close_utc,
                    max(case when key = 'OPEN_TIME_LOCAL' then value end) as open_local,
                    max(case when key = 'CLOSE_TIME_LOCAL' then value end) as close_local
                from db_meta_data group by session_id),
            a as (select min(open_utc) as start_utc, max(close_utc) as end_utc from s)
            select strftime('%Y-%m-%d %H:%M:%S', a.start_utc),
                   strftime('%Y-%m-%d %H:%M:%S', a.end_utc),
                   strftime('%Y-%m-%d %H:%M:%S', b.open_local),
                   strftime('%Y-%m-%d %H:%M:%S', c.close_local)
            from a
            inner join s b on a.start_utc = b.open_utc
            inner join s c on a.end_utc = c.close_utc
            limit 1";

        private SQLiteConnection _connection;
        private SvcLogger _logger;
        private bool _disposed;

        public string DbFilePath { get; private set; }

        public bool IsConnected
        {
            get { return _connection != null && _connection.State == ConnectionState.Open; }
        }

        /// <summary>
        /// Opens the database file, creating it when it does not exist (an existing file is never
        /// replaced). Any open connection of this engine is closed first.
        /// </summary>
        public bool InitDBConnection(string dbFilePath, SvcLogger logger)
        {
            _logger = logger;
            CloseDBConnection();
            try
            {
                if (string.IsNullOrWhiteSpace(dbFilePath))
                {
                    throw new ArgumentException("no database file given");
                }
                _connection = Open(dbFilePath);
                DbFilePath = dbFilePath;
                return true;
            }
            catch (Exception e)
            {
                Log(SvcLogger.LogLevel.Error, "Cannot open database " + CommonHelper.RemoveUserProfileStrings(dbFilePath) + ": " + e.Message);
                CloseDBConnection();
                return false;
            }
        }

        private static SQLiteConnection Open(string dbFilePath)
        {
            var builder = new SQLiteConnectionStringBuilder { DataSource = dbFilePath, FailIfMissing = false };
            var connection = new SQLiteConnection(builder.ConnectionString);
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Executes SQL that returns no result, with optional named parameters (name, value).
        /// Throws on an SQL error or when no connection is open.
        /// </summary>
        public bool RunQuery(string sql, List<Tuple<string, object>> parameters = null)
        {
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            {
                command.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// Reads the result of a query. Each column holds the values as SQLite returns them (text,
        /// integer, real or DBNull). Null when the query fails; the error is logged.
        /// </summary>
        public DataTable RetrieveTableData(string sql)
        {
            try
            {
                using (SQLiteCommand command = CreateCommand(sql, null))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    return ReadTable(reader);
                }
            }
            catch (Exception e)
            {
                Log(SvcLogger.LogLevel.Error, "Query failed: " + e.Message);
                return null;
            }
        }

        private static DataTable ReadTable(SQLiteDataReader reader)
        {
            var table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                if (string.IsNullOrEmpty(name))
                {
                    name = "Column" + (i + 1);
                }
                string unique = name;
                for (int n = 1; table.Columns.Contains(unique); n++)
                {
                    unique = name + n;
                }
                table.Columns.Add(unique, typeof(object));
            }
            var values = new object[reader.FieldCount];
            table.BeginLoadData();
            while (reader.Read())
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = ReadRawValue(reader, i);
                }
                table.Rows.Add(values);
            }
            table.EndLoadData();
            table.AcceptChanges();
            return table;
        }

        /// <summary>The value in its SQLite storage class, whatever type its column declares.</summary>
        private static object ReadRawValue(SQLiteDataReader reader, int i)
        {
            switch (reader.GetFieldAffinity(i))
            {
                case TypeAffinity.Null:
                    return DBNull.Value;
                case TypeAffinity.Int64:
                    return Convert.ToInt64(reader.GetValue(i), CultureInfo.InvariantCulture);
                case TypeAffinity.Double:
                    return Convert.ToDouble(reader.GetValue(i), CultureInfo.InvariantCulture);
                case TypeAffinity.Blob:
                    return reader.GetValue(i);
                default:
                    return reader.GetString(i);
            }
        }

        private SQLiteCommand CreateCommand(string sql, List<Tuple<string, object>> parameters)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("The database connection is not open.");
            }
            var command = new SQLiteCommand(sql, _connection);
            if (parameters != null)
            {
                foreach (Tuple<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Item1, parameter.Item2 ?? DBNull.Value);
                }
            }
            return command;
        }

        /// <summary>
        /// The report row header: system GUID, then the analysis interval's UTC start, UTC end,
        /// local start and local end (yyyy-MM-dd HH:mm:ss), joined by \x01. Null when the database
        /// holds no session.
        /// </summary>
        public bool GetV8RowHeader(string systemGuid, out string header)
        {
            header = null;
            return GetV8RowHeader(systemGuid, ref header, DefaultDelimiter);
        }

        /// <summary>As above, with the given delimiter; the header replaces the value passed in.</summary>
        public bool GetV8RowHeader(string systemGuid, ref string header, char delimiter = DefaultDelimiter)
        {
            header = null;
            string[] interval = ReadAnalysisInterval();
            if (interval == null)
            {
                return false;
            }
            header = (systemGuid ?? string.Empty) + delimiter + string.Join(delimiter.ToString(), interval);
            return true;
        }

        /// <summary>
        /// The analysis interval in UTC, in the order 021 and 023 use it: first its end (the latest
        /// CLOSE_TIME_UTC), then its start (the earliest OPEN_TIME_UTC). False when there is no session.
        /// </summary>
        public bool GetdbOpenCloseTimeUTC(out DateTime intervalEndUtc, out DateTime intervalStartUtc)
        {
            intervalEndUtc = DateTime.MinValue;
            intervalStartUtc = DateTime.MinValue;
            string[] interval = ReadAnalysisInterval();
            if (interval == null)
            {
                return false;
            }
            const DateTimeStyles utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            intervalStartUtc = DateTime.ParseExact(interval[0], CommonHelper.DCAReportTimestampFormat, CultureInfo.InvariantCulture, utc);
            intervalEndUtc = DateTime.ParseExact(interval[1], CommonHelper.DCAReportTimestampFormat, CultureInfo.InvariantCulture, utc);
            return true;
        }

        /// <summary>UTC start, UTC end, local start, local end; null when any is missing.</summary>
        private string[] ReadAnalysisInterval()
        {
            DataTable table = RetrieveTableData(AnalysisIntervalQuery);
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            var interval = new string[4];
            for (int i = 0; i < 4; i++)
            {
                object value = table.Rows[0][i];
                if (value == null || value == DBNull.Value)
                {
                    return null;
                }
                interval[i] = value.ToString();
            }
            return interval;
        }

        /// <summary>Runs config.Query and writes its rows as logDataTableResults does.</summary>
        public bool LogQueryResults(LogQueryResultsConfig config)
        {
            if (config == null || string.IsNullOrWhiteSpace(config.Query))
            {
                Log(SvcLogger.LogLevel.Error, "LogQueryResults: no query given");
                return false;
            }
            DataTable table = RetrieveTableData(config.Query);
            if (table == null)
            {
                return false;
            }
            return logDataTableResults(config, table);
        }

        /// <summary>
        /// Writes the table to DirectoryPath/&lt;FilenamePrefix&gt;_&lt;yyyyMMddHHmmss&gt;.V8 (UTC), one
        /// line per row: Prefix, then each value, joined by \x01 (invariant culture). A table
        /// without rows writes no file. False when the table is null or the file cannot be written.
        /// </summary>
        public bool logDataTableResults(LogQueryResultsConfig config, DataTable table)
        {
            if (config == null || table == null)
            {
                Log(SvcLogger.LogLevel.Error, "logDataTableResults: no configuration or no data");
                return false;
            }
            try
            {
                var text = new StringBuilder();
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    bool first = true;
                    if (config.Prefix != null)
                    {
                        text.Append(config.Prefix);
                        first = false;
                    }
                    foreach (object value in row.ItemArray)
                    {
                        if (!first)
                        {
                            text.Append(DefaultDelimiter);
                        }
                        text.Append(FormatValue(value));
                        first = false;
                    }
                    text.Append('\n');
                }
                if (text.Length == 0)
                {
                    Log(SvcLogger.LogLevel.Debug, "logDataTableResults: no rows for " + config.FilenamePrefix);
                    return true;
                }
                string directory = string.IsNullOrEmpty(config.DirectoryPath) ? "." : config.DirectoryPath;
                Directory.CreateDirectory(directory);
                string path = Path.Combine(directory, CommonHelper.GenerateDCAStandardFilename(config.FilenamePrefix, ReportFileExtension, "_"));
                // Appends, so two reports of one prefix within the same second are both kept.
                File.AppendAllText(path, text.ToString(), new UTF8Encoding(false));
                Log(SvcLogger.LogLevel.Debug, "Report written: " + CommonHelper.RemoveUserProfileStrings(path));
                return true;
            }
            catch (Exception e)
            {
                Log(SvcLogger.LogLevel.Error, "Cannot write the report " + config.FilenamePrefix + ": " + e.Message);
                return false;
            }
        }

        private static string FormatValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }
            if (value is DateTime time)
            {
                return CommonHelper.ToDCAReportString(time);
            }
            if (value is IFormattable formattable)
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        /// <summary>
        /// Inserts every row of the table into the database file with the given INSERT statement,
        /// whose ? placeholders take the row's values in column order, in one transaction.
        /// Throws on an error (nothing is inserted then).
        /// </summary>
        public bool InsertDataTableInto(string dbFilePath, DataTable data, string insertQuery)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            bool ownConnection = !IsConnected || !string.Equals(Path.GetFullPath(dbFilePath), Path.GetFullPath(DbFilePath));
            SQLiteConnection connection = ownConnection ? Open(dbFilePath) : _connection;
            try
            {
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (var command = new SQLiteCommand(insertQuery, connection, transaction))
                {
                    var parameters = new SQLiteParameter[data.Columns.Count];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        parameters[i] = new SQLiteParameter();
                        command.Parameters.Add(parameters[i]);
                    }
                    foreach (DataRow row in data.Rows)
                    {
                        if (row.RowState == DataRowState.Deleted)
                        {
                            continue;
                        }
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            parameters[i].Value = row[i] ?? DBNull.Value;
                        }
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                return true;
            }
            finally
            {
                if (ownConnection)
                {
                    connection.Dispose();
                }
            }
        }

        public void CloseDBConnection()
        {
            if (_connection != null)
            {
                try
                {
                    _connection.Close();
                    _connection.Dispose();
                }
                catch (Exception e)
                {
                    Log(SvcLogger.LogLevel.Warning, "Closing the database failed: " + e.Message);
                }
                _connection = null;
            }
        }

        private void Log(SvcLogger.LogLevel level, string message)
        {
            if (_logger != null)
            {
                _logger.Log(level, message);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    CloseDBConnection();
                }
                _disposed = true;
            }
        }
    }
}
