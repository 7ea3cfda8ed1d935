/*
 * The collector inputs that the shared readers below use and that no given SQL names: the battery
 * and power-state metrics (MetricsMap), the foreground window and user idle time (AnalyzerHelper)
 * and the mouse cursor state (IconState). This is the one table of their input libraries and
 * INPUT_DESCRIPTION values; the tests' collector-database builder uses the same entries.
 * ReadCounters returns the counter rows of a set of inputs in time order.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace Intel.SUR.Common
{
    public sealed class CollectorInput
    {
        public const string UllCounters = "counters_ULL_TIME_DATA";
        public const string StringCounters = "counters_STRING_TIME_DATA";

        public string Library { get; }
        public string Description { get; }
        public string CounterTable { get; }

        public CollectorInput(string library, string description, string counterTable)
        {
            Library = library;
            Description = description;
            CounterTable = counterTable;
        }
    }

    /// <summary>One counter value of an input.</summary>
    public sealed class CounterSample
    {
        public long SessionId;
        public DateTime Time;
        public string PrivateData;
        public string Description;
        public object Value;
    }

    public static class CollectorInputs
    {
        // Battery (ACPI-BATTERY): time left in seconds (0xFFFFFFFF when unknown), charge left in percent,
        // power source 0 = DC (battery), 1 = AC.
        public static readonly CollectorInput BatteryRemainingTime = new CollectorInput("ACPI-BATTERY", "ACPI-BATTERY:::REMAINING_TIME:SECS:", CollectorInput.UllCounters);
        public static readonly CollectorInput BatteryRemainingCapacity = new CollectorInput("ACPI-BATTERY", "ACPI-BATTERY:::REMAINING_CAPACITY:PERCENT:", CollectorInput.UllCounters);
        public static readonly CollectorInput BatteryPowerSource = new CollectorInput("ACPI-BATTERY", "ACPI-BATTERY:::POWER_SOURCE::", CollectorInput.UllCounters);

        // System power state transitions (as the WiFi task reads them): a row at each wake-up / going to sleep.
        public static readonly CollectorInput SystemPowerUp = new CollectorInput("SYSTEMPOWERSTAT", "OS:::SSTATE_UP::", CollectorInput.UllCounters);
        public static readonly CollectorInput SystemPowerDown = new CollectorInput("SYSTEMPOWERSTAT", "OS:::SSTATE_DOWN::", CollectorInput.UllCounters);

        // Foreground window: one sample (rows of equal MEASUREMENT_TIME) each time the foreground window changes.
        public static readonly CollectorInput ForegroundExecName = new CollectorInput("FOREGROUND", "OS::FOREGROUND:EXECNAME::", CollectorInput.StringCounters);
        public static readonly CollectorInput ForegroundPid = new CollectorInput("FOREGROUND", "OS::FOREGROUND:PID::", CollectorInput.UllCounters);
        public static readonly CollectorInput ForegroundWindowWidth = new CollectorInput("FOREGROUND", "OS::FOREGROUND:WINDOW_WIDTH:PIXELS:", CollectorInput.UllCounters);
        public static readonly CollectorInput ForegroundWindowHeight = new CollectorInput("FOREGROUND", "OS::FOREGROUND:WINDOW_HEIGHT:PIXELS:", CollectorInput.UllCounters);
        public static readonly CollectorInput ForegroundDesktopSurface = new CollectorInput("FOREGROUND", "OS::FOREGROUND:DESKTOP_SURFACE:PIXELS:", CollectorInput.UllCounters);
        public static readonly CollectorInput ForegroundDisplaySize = new CollectorInput("FOREGROUND", "OS::FOREGROUND:DISPLAY_SIZE:PIXELS:", CollectorInput.UllCounters);

        // User idle: written when the user comes back, at that time, with the length of the idle period in ms.
        public static readonly CollectorInput UserIdleTime = new CollectorInput("USER-IDLE", "OS::USER:IDLE_TIME:MS:", CollectorInput.UllCounters);

        // Mouse cursor state: the name of an IconStates member, at each change of the cursor.
        public static readonly CollectorInput MouseCursorState = new CollectorInput("MOUSE-CURSOR", "OS:::MOUSE_CURSOR_STATE::", CollectorInput.StringCounters);

        /// <summary>
        /// The counter rows of the inputs measured at or after since, in time order; null (logged) on a database error.
        /// </summary>
        public static List<CounterSample> ReadCounters(string idcDatabase, SvcLogger logger, DateTime since, params CollectorInput[] inputs)
        {
            var samples = new List<CounterSample>();
            try
            {
                using (var connection = OpenReadOnly(idcDatabase))
                {
                    foreach (var byTable in inputs.GroupBy(i => i.CounterTable))
                    {
                        using (var command = connection.CreateCommand())
                        {
                            var names = new List<string>();
                            foreach (CollectorInput input in byTable)
                            {
                                string name = "@d" + names.Count;
                                names.Add(name);
                                command.Parameters.AddWithValue(name, input.Description);
                            }
                            command.Parameters.AddWithValue("@since", since.ToString(CommonHelper.DCAReportTimestampMsFormat, CultureInfo.InvariantCulture));
                            // The table name comes from the fixed table above, never from input. ifnull() hides
                            // VALUE's declared type, so the provider returns the stored 64-bit value as it is
                            // (a column declared int would be read as Int32 and cut 0xFFFFFFFF to -1).
                            command.CommandText = "select c.SESSION_ID, strftime('%Y-%m-%d %H:%M:%f', c.MEASUREMENT_TIME), c.PRIVATE_DATA, b.INPUT_DESCRIPTION, ifnull(c.VALUE, NULL)" +
                                " from inputs b inner join " + byTable.Key + " c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID" +
                                " where b.INPUT_DESCRIPTION in (" + string.Join(",", names) + ")" +
                                " and julianday(c.MEASUREMENT_TIME) >= julianday(@since)";
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    if (reader.IsDBNull(1))
                                    {
                                        continue; // a time SQLite cannot read
                                    }
                                    samples.Add(new CounterSample
                                    {
                                        SessionId = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
                                        Time = DateTime.ParseExact(reader.GetString(1), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                                        PrivateData = reader.IsDBNull(2) ? null : Convert.ToString(reader.GetValue(2), CultureInfo.InvariantCulture),
                                        Description = reader.GetString(3),
                                        Value = reader.GetValue(4)
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger?.Log(SvcLogger.LogLevel.Error, "Cannot read collector inputs: " + e.Message);
                return null;
            }
            return samples.OrderBy(s => s.Time).ToList();
        }

        /// <summary>Each session's CLOSE_TIME_LOCAL (the collector's measurement times are local); null on a database error.</summary>
        public static Dictionary<long, DateTime> ReadSessionEnds(string idcDatabase, SvcLogger logger)
        {
            var ends = new Dictionary<long, DateTime>();
            try
            {
                using (var connection = OpenReadOnly(idcDatabase))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "select session_id, strftime('%Y-%m-%d %H:%M:%f', value) from db_meta_data where key = @key";
                    command.Parameters.AddWithValue("@key", "CLOSE_TIME_LOCAL");
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (!reader.IsDBNull(1))
                            {
                                ends[Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture)] =
                                    DateTime.ParseExact(reader.GetString(1), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger?.Log(SvcLogger.LogLevel.Error, "Cannot read collector sessions: " + e.Message);
                return null;
            }
            return ends;
        }

        private static SQLiteConnection OpenReadOnly(string idcDatabase)
        {
            var builder = new SQLiteConnectionStringBuilder { DataSource = idcDatabase, ReadOnly = true, FailIfMissing = true };
            var connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
