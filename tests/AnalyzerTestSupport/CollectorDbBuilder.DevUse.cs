/*
 * The device-interface inputs that 022 DevUseAnalyzerTask reads: a device's GUID, hardware name
 * and friendly name (STRING) with its status (ULL: 1 inserted, 2 removed, 4 present), one device
 * instance per private data value; the system's power-state changes (inputs OS:::SSTATE_UP/DOWN
 * named SYSTEMPOWERSTAT(1)/(0)); and the 2-in-1 state (1 U, 2 T, 3 NT). The task reads the
 * inputs' INPUT_NAME and GUID columns too: EnsureInputNameColumns adds them.
 */
using System;
using System.Data.SQLite;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        public const string DevInterfaceLibrary = "DEVINTERFACE";

        public CollectorDbBuilder AddDeviceStatus(int sessionId, DateTime localTime, int instance, string devGuid, string hwName, string friendlyName, long status)
        {
            EnsureInputNameColumns();
            string privateData = instance.ToString();
            AddString(sessionId, DevInterfaceLibrary, "DEVINTERFACE:::DEV_GUID::", localTime, devGuid, privateData);
            AddString(sessionId, DevInterfaceLibrary, "DEVINTERFACE:::DEVICE_HW_NAME::", localTime, hwName, privateData);
            AddString(sessionId, DevInterfaceLibrary, "DEVINTERFACE:::DEVICE_FRIENDLY_NAME::", localTime, friendlyName, privateData);
            return AddUll(sessionId, DevInterfaceLibrary, "DEVINTERFACE:::STATUS::", localTime, status, privateData);
        }

        public CollectorDbBuilder AddPowerState(int sessionId, DateTime localTime, bool up)
        {
            EnsureInputNameColumns();
            string description = up ? "OS:::SSTATE_UP::" : "OS:::SSTATE_DOWN::";
            Execute("update inputs set INPUT_NAME = ? where ID_INPUT = ?", up ? "SYSTEMPOWERSTAT(1)" : "SYSTEMPOWERSTAT(0)", Input(sessionId, "OS", description));
            return AddUll(sessionId, "OS", description, localTime, 1);
        }

        public CollectorDbBuilder Add2In1State(int sessionId, DateTime localTime, long state)
        {
            return AddUll(sessionId, DevInterfaceLibrary, "DEVINTERFACE:::2_IN_1_STATE::", localTime, state);
        }

        /// <summary>Adds the collector's inputs columns INPUT_NAME and GUID where the table lacks them.</summary>
        public CollectorDbBuilder EnsureInputNameColumns()
        {
            bool hasName = false, hasGuid = false;
            using (var command = new SQLiteCommand("pragma table_info(inputs)", _connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string column = reader.GetString(1);
                    hasName |= string.Equals(column, "INPUT_NAME", StringComparison.OrdinalIgnoreCase);
                    hasGuid |= string.Equals(column, "GUID", StringComparison.OrdinalIgnoreCase);
                }
            }
            if (!hasName)
            {
                Execute("alter table inputs add column INPUT_NAME text");
            }
            if (!hasGuid)
            {
                Execute("alter table inputs add column GUID text");
            }
            return this;
        }
    }
}
