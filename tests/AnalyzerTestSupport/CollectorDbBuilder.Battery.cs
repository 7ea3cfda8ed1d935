/*
 * The battery rows of 013: the static battery inputs its SQL names (chemistry, capacities, count),
 * and the dynamic battery and power-state inputs of CollectorInputs (read through MetricsMap).
 */
using System;
using Intel.SUR.Common;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        public const string BatteryLibrary = "ACPI-BATTERY";

        /// <summary>One battery's static sample (privateData tells the batteries apart).</summary>
        public CollectorDbBuilder AddBatteryInfo(int sessionId, DateTime localTime, string chemistry, long designedMWh, long fullChargeMWh, long batteryCount, string privateData = "0")
        {
            return AddString(sessionId, BatteryLibrary, "ACPI-BATTERY:::CHEMISTRY::", localTime, chemistry, privateData)
                .AddUll(sessionId, BatteryLibrary, "ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:", localTime, designedMWh, privateData)
                .AddUll(sessionId, BatteryLibrary, "ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:", localTime, fullChargeMWh, privateData)
                .AddUll(sessionId, BatteryLibrary, "ACPI-BATTERY:::BATTERY_COUNT::", localTime, batteryCount, privateData);
        }

        public CollectorDbBuilder AddCollectorInput(int sessionId, CollectorInput input, DateTime localTime, object value)
        {
            return AddCounter(input.CounterTable, sessionId, input.Library, input.Description, localTime, value);
        }

        /// <summary>Power source (AC or battery) with the charge and time left.</summary>
        public CollectorDbBuilder AddBatteryState(int sessionId, DateTime localTime, bool ac, long percentLeft, long secondsLeft)
        {
            return AddCollectorInput(sessionId, CollectorInputs.BatteryPowerSource, localTime, ac ? 1L : 0L)
                .AddCollectorInput(sessionId, CollectorInputs.BatteryRemainingCapacity, localTime, percentLeft)
                .AddCollectorInput(sessionId, CollectorInputs.BatteryRemainingTime, localTime, secondsLeft);
        }

        public CollectorDbBuilder AddSleep(int sessionId, DateTime localTime)
        {
            return AddCollectorInput(sessionId, CollectorInputs.SystemPowerDown, localTime, 1L);
        }

        public CollectorDbBuilder AddWakeUp(int sessionId, DateTime localTime)
        {
            return AddCollectorInput(sessionId, CollectorInputs.SystemPowerUp, localTime, 1L);
        }
    }
}
