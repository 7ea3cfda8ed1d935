/*
 * Reads BitLocker protection status through WMI. It lists the Win32_EncryptableVolume instances,
 * opens each one again by its DeviceID, and calls GetProtectionStatus. The first volume whose
 * status is a defined ProtectionStatus value decides the result. If none does, or the namespace
 * query fails, PROTECTION_UNKNOWN is returned, so the shown code never returns null.
 */
using System;
using System.Linq;
using System.Management;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.SystemHelpers.BitlockerStatusChecker
{
    internal class BitlockerStatusChecker : IBitlockerStatusChecker
    {
        public ProtectionStatus? GetBitlockerStatus()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\cimv2\\Security\\MicrosoftVolumeEncryption", "SELECT * FROM Win32_EncryptableVolume");
                foreach (var managementObject in searcher.Get().OfType<ManagementObject>())
                {
                    try
                    {
                        // A volume whose lookup or method call throws is skipped by the empty
                        // catch, and the loop moves on to the next one.
                        using var encryptableVolume = new ManagementObject("root\\cimv2\\Security\\MicrosoftVolumeEncryption", $"Win32_EncryptableVolume.DeviceID='{managementObject["DeviceID"]?.ToString()?.Replace("\\", "\\\\")}'", null);
                        var result = encryptableVolume.InvokeMethod("GetProtectionStatus", null, null);
                        if(result?["ProtectionStatus"] == null) continue;
                        // A status number outside the enum does not end the search; the next
                        // volume is tried.
                        if (int.TryParse(result["ProtectionStatus"].ToString(), out var protectionStatus) &&
                            Enum.IsDefined(typeof(ProtectionStatus), protectionStatus))
                            return (ProtectionStatus)protectionStatus;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while checking if bitlocker is enabled.");
            }

            return ProtectionStatus.PROTECTION_UNKNOWN;
        }
    }
}
