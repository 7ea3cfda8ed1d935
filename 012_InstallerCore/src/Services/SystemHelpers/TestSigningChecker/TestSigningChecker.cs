/*
 * Reports whether test signing is on by looking for TESTSIGNING, in any letter case, in the
 * SystemStartOptions registry value.
 */
using System;
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;

namespace Installer.Core.Services.SystemHelpers.TestSigningChecker
{
    public class TestSigningChecker : ITestSigningChecker
    {
        public bool? IsTestSigningEnabled()
        {
            try
            {
                using var controlKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control");
                var systemStartOptions = controlKey?.GetValue("SystemStartOptions")?.ToString();

                // A missing key or value, or a failed read, gives null, so callers can tell
                // unknown apart from false.
                if (systemStartOptions != null)
                    return systemStartOptions.Contains("TESTSIGNING", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while checking test signing.");
            }

            return null;
        }
    }
}
