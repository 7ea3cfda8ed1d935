/*
 * Formats a multi-line text report about devices and their INF driver files. Each non-null
 * DeviceDataBundle becomes a block holding the device's name, instance path and manufacturer,
 * followed by three INF sections: matching Driver Store INFs, the INF the device uses, and
 * matching installer INFs. For each INF, the compatibility validation manager supplies the
 * matching Models section and entry. Nesting comes from prefixing two spaces to every non-empty
 * line.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Installer.Core.Models;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Collectors.DeviceBundleCollector;

public class DeviceBundleDetailsPreparer : IDeviceBundleDetailsPreparer
{
    private readonly ICompatibilityValidationManager _compatibilityValidationManager;

    public DeviceBundleDetailsPreparer(ICompatibilityValidationManager compatibilityValidationManager)
    {
        _compatibilityValidationManager = compatibilityValidationManager ?? throw new ArgumentNullException(nameof(compatibilityValidationManager));
    }

    public string PrepareDetailedInfoAboutDeviceBundles(IEnumerable<DeviceDataBundle> deviceBundles, string header)
    {
        try
        {
            if (deviceBundles == null)
            {
                throw new ArgumentNullException(nameof(deviceBundles));
            }

            // Starts with two blank lines, then the header, with the opening brace on the next
            // line.
            var result = new StringBuilder($"\n\n{header}");
            result.AppendLine("\n{");

            foreach (var deviceBundle in deviceBundles)
            {
                if (deviceBundle == null)
                {
                    continue;
                }

                string driversCollectionForDevice = GetDeviceDataBundleDetailedInfo(deviceBundle);
                // Indenting here pushes each device block two spaces inside the outer braces.
                driversCollectionForDevice = AddStringAtBeginningForEachLine(driversCollectionForDevice, "  ");
                result.Append(driversCollectionForDevice);
            }

            result.AppendLine("}");

            return result.ToString();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while preparing detailed info about devices.");
        }

        return string.Empty;
    }

    private static string GetDeviceDetailedInfo(IDevice device)
    {
        var result = new StringBuilder();
        result.AppendLine("Device");
        result.AppendLine("{");
        result.AppendLine($"  Device name: {device.DisplayName ?? "NULL"}");
        result.AppendLine($"  Device instance path: {device.DeviceInstancePath ?? "NULL"}");
        result.AppendLine($"  Device manufacturer: {device.Manufacturer ?? "NULL"}");
        result.AppendLine("}");

        return result.ToString();
    }

    private static string AddStringAtBeginningForEachLine(string baseStr, string addAtBeginningStr)
    {
        var result = new StringBuilder();
        // Splitting on Environment.NewLine matches what AppendLine writes, so the lines built by
        // this class split cleanly.
        string[] arr = baseStr.Split(Environment.NewLine, StringSplitOptions.None);

        foreach (string str in arr)
        {
            // Empty lines are dropped, which also removes the trailing empty piece after the final
            // newline; the result ends with a newline whenever any line remains.
            if (!string.IsNullOrEmpty(str))
            {
                result.AppendLine(addAtBeginningStr + str);
            }
        }

        return result.ToString();
    }

    private string GetDeviceDataBundleDetailedInfo(DeviceDataBundle dataBundle)
    {
        var result = new StringBuilder();

        string deviceInfo = GetDeviceDetailedInfo(dataBundle.Device);
        // BaseInfUsedByDevice is wrapped in a list so it can go through the same formatter as the
        // other INF collections.
        List<IInfFile> compatibleBaseDeviceInf = dataBundle.BaseInfUsedByDevice != null ? new List<IInfFile> { dataBundle.BaseInfUsedByDevice } : new List<IInfFile>();

        string compatibleDriverStoreInf = GetInfFileDetailedInfo(dataBundle.Device, dataBundle.MatchingDriverStoreInfFiles, "All matching/supported Driver Store INF files:");

        // With no base INF but a known DriverStoreLocationPath, the section shows just that path.
        // Otherwise it is formatted as an INF list, which prints a quoted NULL when empty; for
        // example, no base INF and an empty path give: INF file in use by device: "NULL".
        string driverInfoUsedByDevice = compatibleBaseDeviceInf.Count == 0 && !string.IsNullOrEmpty(dataBundle.Device.DriverStoreLocationPath) ? "INF file in use by device: " + dataBundle.Device.DriverStoreLocationPath : GetInfFileDetailedInfo(dataBundle.Device, compatibleBaseDeviceInf, "INF file in use by device:");

        string allCompatibleInstallerInfs = GetInfFileDetailedInfo(dataBundle.Device, dataBundle.AllMatchingInstallerInfs, "All matching Installer INF files:");

        // Each section is indented two spaces inside the bundle's braces, and because each already
        // ends with a newline, AppendLine leaves a blank line after it.
        deviceInfo = AddStringAtBeginningForEachLine(deviceInfo, "  ");
        compatibleDriverStoreInf = AddStringAtBeginningForEachLine(compatibleDriverStoreInf, "  ");
        driverInfoUsedByDevice = AddStringAtBeginningForEachLine(driverInfoUsedByDevice, "  ");
        allCompatibleInstallerInfs = AddStringAtBeginningForEachLine(allCompatibleInstallerInfs, "  ");

        result.AppendLine("{");
        result.AppendLine(deviceInfo);
        result.AppendLine(compatibleDriverStoreInf);
        result.AppendLine(driverInfoUsedByDevice);
        result.AppendLine(allCompatibleInstallerInfs);
        result.AppendLine("}");

        return result.ToString();
    }

    private string GetInfFileDetailedInfo(IDevice device, ICollection<IInfFile> infFiles, string header)
    {
        if (infFiles.Count == 0)
        {
            // An empty collection collapses to one line holding the header and a quoted NULL.
            return $"{header} \"NULL\"";
        }

        var result = new StringBuilder();
        result.AppendLine(header);

        foreach (var compatibleInf in infFiles)
        {
            (var matchingModelsEntry, var matchingModelsSection) = _compatibilityValidationManager.MatchingModelsEntryForDeviceWithModelSection(device, compatibleInf);
            result.AppendLine("{");
            result.AppendLine($"  INF file path: \"{compatibleInf?.InfFilePath ?? "NULL"}\"");
            // Dates use MM/dd/yyyy with the invariant culture, so the output does not vary with
            // the machine's locale.
            result.AppendLine($"  INF file date: \"{compatibleInf?.VersionSection?.DriverVer?.VersionDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) ?? "NULL"}\"");
            result.AppendLine($"  INF file version: \"{compatibleInf?.Version?.ToString() ?? "NULL"}\"");
            result.AppendLine($"  INF Models Section: \"{matchingModelsSection?.SectionName?.ToString() ?? "NULL"}\"");
            result.AppendLine($"  INF Models Entry: \"{matchingModelsEntry?.ToString() ?? "NULL"}\"");
            result.AppendLine("}");
        }

        return result.ToString();
    }
}
