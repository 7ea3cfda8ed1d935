/*
 * Builds a multi-line text dump of a device list for logging: the caller's header, then a
 * brace-wrapped list in which each device gets a nested brace block with its display name,
 * version, instance path and manufacturer. Any failure, including a null list, is logged and
 * yields an empty string.
 */
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Installer.Core.Services.Collectors.DeviceCollector
{
    public class DeviceDetailsPreparer : IDeviceDetailsPreparer
    {
        public string PrepareDetailedInfoAboutDevices(IEnumerable<IDevice> devices, string header)
        {
            try
            {
                if (devices == null)
                {
                    throw new ArgumentNullException("devices");
                }
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine();
                stringBuilder.Append(header);
                stringBuilder.Append('{');
                // An empty list still produces a complete block: the header, "{", a line "
                // EMPTY", then "}".
                if (!devices.Any())
                {
                    stringBuilder.AppendLine("  EMPTY");
                }
                // Grouping by ClassGuid and then flattening lists all devices of one setup class
                // together, with classes in order of first appearance; for example, classes A, B,
                // A come out as A, A, B.
                foreach (IDevice item in (from c in devices
                    group c by c.ClassGuid).SelectMany((IGrouping<Guid, IDevice> c) => c))
                {
                    // Null entries are skipped without any output.
                    if (item != null)
                    {
                        stringBuilder.AppendLine();
                        stringBuilder.Append("  {");
                        stringBuilder.AppendLine();
                        // A missing property prints as the literal NULL, not as a blank.
                        stringBuilder.AppendLine(CultureInfo.InvariantCulture, $"    Device detected: {item.DisplayName ?? "NULL"}");
                        stringBuilder.AppendLine(CultureInfo.InvariantCulture, $"    Version: {item.Version ?? "NULL"}");
                        stringBuilder.AppendLine(CultureInfo.InvariantCulture, $"    Device Instance Path: {item.DeviceInstancePath ?? "NULL"}");
                        stringBuilder.AppendLine(CultureInfo.InvariantCulture, $"    Device manufacturer: {item.Manufacturer ?? "NULL"}");
                        stringBuilder.Append("  }");
                    }
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while preparing detailed info about devices.");
            }
            return string.Empty;
        }
    }
}
