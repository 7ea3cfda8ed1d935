/*
 * Turns a sequence of device bundles into one text block under the given header.
 */
using Installer.Core.Models;

namespace Installer.Core.Services.Collectors.DeviceBundleCollector;

public interface IDeviceBundleDetailsPreparer
{
    string PrepareDetailedInfoAboutDeviceBundles(IEnumerable<DeviceDataBundle> deviceBundles, string header);
}
