/*
 * Pairs each device found by the device collector with four kinds of INF data: matching
 * driver-store INF files, extension INF files in use, the base INF in use, and matching INF files
 * from the installer's own package. There are two lazy results, one for present devices only and
 * one that also covers devices not currently present, and both use the same matching path. Devices
 * are matched concurrently, and so are the four lookups for each device. Reset restarts both
 * results and the device collector beneath them.
 */
using Installer.Core.Models;
using Installer.Core.Services.Collectors.DeviceCollector;
using Installer.Core.Services.DeviceInfFileMatcher.DriverStoreInfSelector;
using Installer.Core.Services.DeviceInfFileMatcher.InstallerInfSelector;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Services.Collectors.DeviceBundleCollector
{
    public class DeviceBundleCollector : IDeviceBundleCollector
    {
        private readonly IDevicesCollector _devicesCollector;

        private readonly IDriverStoreInfFileSelector _driverStoreInfFileSelector;

        private readonly IInstallerInfSelector _installerInfFileSelector;

        public DeviceBundleCollector(IDevicesCollector devicesCollector, IDriverStoreInfFileSelector driverStoreInfFileSelector, IInstallerInfSelector installerInfFileSelector)
        {
            // Each dependency is checked at construction, so a missing one fails here and not
            // inside a later lazy evaluation.
            _devicesCollector = devicesCollector ?? throw new ArgumentNullException("devicesCollector");
            _driverStoreInfFileSelector = driverStoreInfFileSelector ?? throw new ArgumentNullException("driverStoreInfFileSelector");
            _installerInfFileSelector = installerInfFileSelector ?? throw new ArgumentNullException("installerInfFileSelector");
            // The factories read the collector's lazies only when first awaited, so no device
            // enumeration or INF matching happens during construction.
            IntelDevicesWithMatchingInfFiles = new AsyncLazy<ICollection<DeviceDataBundle>>(() => GetIntelDevicesWithMatchingInfFilesAsync(_devicesCollector.SupportedDevices));
            IntelDevicesWithMatchingInfFilesIncludingNotPresent = new AsyncLazy<ICollection<DeviceDataBundle>>(() => GetIntelDevicesWithMatchingInfFilesAsync(_devicesCollector.SupportedDevicesIncludingNotPresent));
        }

        public AsyncLazy<ICollection<DeviceDataBundle>> IntelDevicesWithMatchingInfFiles { get; }

        public AsyncLazy<ICollection<DeviceDataBundle>> IntelDevicesWithMatchingInfFilesIncludingNotPresent { get; }

        public void Reset()
        {
            IntelDevicesWithMatchingInfFiles.Restart();
            IntelDevicesWithMatchingInfFilesIncludingNotPresent.Restart();
            // The device collector is reset as well, because the bundle factories await its lazies
            // and would otherwise be rebuilt over its earlier device lists.
            _devicesCollector.Reset();
        }

        public async Task<ICollection<DeviceDataBundle>> GetIntelDevicesWithMatchingInfFilesAsync(AsyncLazy<ICollection<IDevice>> devicesBase)
        {
            try
            {
                ICollection<IDevice> devicesInfo = await devicesBase;
                // A concurrent bag is used because each device's continuation may add from a
                // different thread after ConfigureAwait(false), so the returned list need not
                // follow the device order.
                ConcurrentBag<DeviceDataBundle> deviceDataBundles = new ConcurrentBag<DeviceDataBundle>();

                await Task.WhenAll(devicesInfo.Select(async delegate (IDevice dev)
                {
                    DeviceDataBundle item = await MatchDriversForSingleDeviceAsync(dev).ConfigureAwait(continueOnCapturedContext: false);
                    deviceDataBundles.Add(item);
                })).ConfigureAwait(continueOnCapturedContext: false);
                return deviceDataBundles.ToList();
            }
            catch (Exception ex)
            {
                // If matching fails for any one device, Task.WhenAll rethrows and the whole result
                // is an empty list, not a partial one. A failure while awaiting devicesBase ends
                // the same way.
                Logger.Exception(ex, "Something went wrong while searching for Display and Other devices supported by the installer.");
                return new List<DeviceDataBundle>();
            }
        }

        private async Task<DeviceDataBundle> MatchDriversForSingleDeviceAsync(IDevice device)
        {
            // All four lookups are started before any is awaited, so they run concurrently. The
            // first three query the driver store and the last queries the installer's INF files.
            Task<ICollection<Readers.InfFilesReader.InfFileModels.IInfFile>> matchingInfsInDriverStoreTask = _driverStoreInfFileSelector.CollectMatchingIntelDriversForDeviceAsync(device);
            Task<ICollection<Readers.InfFilesReader.InfFileModels.IInfFile>> extensionInfsInUseTask = _driverStoreInfFileSelector.CollectExtensionDriversInUseForDeviceAsync(device);
            Task<Readers.InfFilesReader.InfFileModels.IInfFile> infInUseTask = _driverStoreInfFileSelector.CollectBaseDriverInUseForDeviceAsync(device);
            Task<ICollection<Readers.InfFilesReader.InfFileModels.IInfFile>> matchingInfsTask = _installerInfFileSelector.GetMatchingInfFilesForDeviceAsync(device);
            // WhenAll waits for every task and throws if any fails. The awaits that follow only
            // unwrap results of tasks that have already completed.
            await Task.WhenAll(matchingInfsInDriverStoreTask, extensionInfsInUseTask, infInUseTask, matchingInfsTask).ConfigureAwait(continueOnCapturedContext: false);
            ICollection<Readers.InfFilesReader.InfFileModels.IInfFile> matchingInfsInDriverStore = await matchingInfsInDriverStoreTask;
            ICollection<Readers.InfFilesReader.InfFileModels.IInfFile> extensionInfsInUse = await extensionInfsInUseTask;
            Readers.InfFilesReader.InfFileModels.IInfFile infInUse = await infInUseTask;
            ICollection<Readers.InfFilesReader.InfFileModels.IInfFile> matchingInfsInInstaller = await matchingInfsTask;
            // The constructor takes the device fourth and the installer matches last, which is not
            // the order the tasks were started in.
            return new DeviceDataBundle(matchingInfsInDriverStore, extensionInfsInUse, infInUse, device, matchingInfsInInstaller);
        }
    }
}
