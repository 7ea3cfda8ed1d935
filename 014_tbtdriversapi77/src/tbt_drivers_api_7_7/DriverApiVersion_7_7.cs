/*
 * Checks whether the version the driver reports is API 7.7. The sequential layout packed on
 * one-byte boundaries lets instances be marshaled.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public class DriverApiVersion_7_7 : tbt_drivers_api.DriverApiVersion
    {
        public static UInt32 MAJOR_API_VERSION = 7;
        public static UInt32 MINOR_API_VERSION = 7;

        /// <summary>
        /// Both parts must match exactly: 7.7 passes, while 7.6 or 8.7 returns false.
        /// </summary>
        public bool IsCompatible()
        {
            if ((major == MAJOR_API_VERSION) && (minor == MINOR_API_VERSION))
            {
                return true;
            }

            return false;
        }
    }
}
