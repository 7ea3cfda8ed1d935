/*
 * Wraps a SetupAPI SP_DRVINFO_DATA struct together with the DeviceInfoSet it came from, and
 * decodes the struct's raw fields into .NET values each time a property is read. The string
 * properties pin a fixed-size char buffer inside the struct and copy characters up to the first
 * null. DriverDate joins the two 32-bit halves of a FILETIME into one count of 100-nanosecond
 * ticks since 1601 UTC. DriverVersion splits a packed 64-bit value into four 16-bit parts. Nothing
 * is cached, so every read decodes the struct again.
 */
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Utilities.Logging;
using System;

namespace Installer.Core.Services.Readers.DriversReader
{
    public class DriverInfoData
    {
        public DeviceInfoSet DeviceInfoSet;
        public PInvoke.SetupApi.SP_DRVINFO_DATA DriverInfoDataStruct;

        public DriverInfoData(
            DeviceInfoSet deviceInfoSet,
            PInvoke.SetupApi.SP_DRVINFO_DATA driverInfoData
        )
        {
            DeviceInfoSet = deviceInfoSet;
            DriverInfoDataStruct = driverInfoData;
        }

        public string Description
        {
            get
            {
                var result = string.Empty;

                unsafe
                {
                    // Pinning keeps the buffer from moving while new string(char*) reads from it;
                    // the copy stops at the first null char.
                    fixed (char* c = &DriverInfoDataStruct.Description.FixedElementField)
                    {
                        result = new string(c);
                    }
                }

                return result;
            }
        }

        public string MfgName
        {
            get
            {
                var result = string.Empty;

                unsafe
                {
                    fixed (char* c = &DriverInfoDataStruct.MfgName.FixedElementField)
                    {
                        result = new string(c);
                    }
                }

                return result;
            }
        }

        public string ProviderName
        {
            get
            {
                var result = string.Empty;

                unsafe
                {
                    fixed (char* c = &DriverInfoDataStruct.ProviderName.FixedElementField)
                    {
                        result = new string(c);
                    }
                }

                return result;
            }
        }

        public DateOnly DriverDate
        {
            get
            {
                var high = (long)DriverInfoDataStruct.DriverDate.dwHighDateTime;
                var low = (long)DriverInfoDataStruct.DriverDate.dwLowDateTime;

                // With the top bit of the high half set, high << 32 would give a negative long,
                // which FromFileTimeUtc rejects, so such dates become DateOnly.MinValue instead.
                if (high > int.MaxValue)
                {
                    return DateOnly.MinValue;
                }

                var fileTime = (high << 32) + low; // DateTime.FromFileTimeUtc - 100-nanosecond intervals

                try
                {
                    return DateOnly.FromDateTime(DateTime.FromFileTimeUtc(fileTime));
                }
                catch
                {
                    // Reached when the tick count is past DateTime's range; uint.MaxValue ticks is
                    // about 429 seconds after the FILETIME epoch, so the fallback date is 1
                    // January 1601.
                    return DateOnly.FromDateTime(DateTime.FromFileTimeUtc(uint.MaxValue));
                }
            }
        }

        public Version DriverVersion
        {
            get
            {
                try
                {
                    var ver = DriverInfoDataStruct.DriverVersion;

                    // The top 16 bits are the major part. For example, 0x0001000200030004 gives
                    // 1.2.3.4.
                    var v4 = (int)(ver >> 48);
                    var v3 = (int)(ver >> 32 & 0xFFFF);
                    var v2 = (int)(ver >> 16 & 0xFFFF);
                    var v1 = (int)(ver & 0xFFFF);

                    return new Version(v4, v3, v2, v1);
                }
                catch (Exception e)
                {
                    // Any failure in the split or in the Version constructor is logged here, and
                    // null is returned instead of a version.
                    Logger.Exception(e, "Something went wrong while getting \"DriverVersion\" for DriverInfoData.");
                }

                return null;
            }
        }
    }
}
