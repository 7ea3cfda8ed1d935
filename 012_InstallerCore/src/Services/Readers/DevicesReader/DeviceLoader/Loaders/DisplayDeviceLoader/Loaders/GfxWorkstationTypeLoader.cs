/*
 * Decides whether a display adapter is a workstation model by pulling the four-character device ID
 * out of each hardware ID and testing it against a fixed prefix. Errors are logged and swallowed,
 * so IsWorkStationDevice keeps its previous value if anything fails.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders
{
    public class GfxWorkstationTypeLoader : IDisplayLoader
    {
        private const string DeviceIdPrefix = "DEV_";
        private const string WorkstationDeviceIdPrefix = "56B";

        public void Load(DisplayDevice displayDevice)
        {
            try
            {
                // Hardware IDs without a DEV_ part yield an empty string and are filtered out. A
                // null HardwareIds list throws and ends in the catch.
                var deviceIds = displayDevice.HardwareIds.Select(i => ExtractDeviceId(i.ToString()))
                    .Where(i => !string.IsNullOrWhiteSpace(i)).ToList();

                displayDevice.IsWorkStationDevice = deviceIds.Any(IsDeviceIdWorkstation);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while loading whether device type is workstation");
            }
        }

        private static string ExtractDeviceId(string hardwareId)
        {
            // Captures the four word characters after DEV_, so a hardware ID containing
            // DEV_56B0&SUBSYS yields 56B0.
            var pattern = @$"{DeviceIdPrefix}(\w{{4}})";
            var match = Regex.Match(hardwareId, pattern);

            if (match.Success)
            {
                return match.Groups[1].Value;
            }

            return string.Empty;
        }

        private bool IsDeviceIdWorkstation(string deviceId)
        {
            // The match is case-sensitive and unanchored: the ID passes if 56B followed by a digit
            // appears anywhere in it. So 56B3 matches, while 56BA does not.
            var pattern = @$"{WorkstationDeviceIdPrefix}[0-9]";
            
            return Regex.IsMatch(deviceId, pattern);
        }
    }
}
