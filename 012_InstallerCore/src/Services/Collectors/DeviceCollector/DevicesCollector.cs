/*
 * Enumerates devices through two device information sets, one limited to present devices and one
 * that includes not-present ones, and turns the accepted ones into IDevice objects through the
 * device factory. A device is accepted when its setup class GUID is a key of
 * DeviceFactory.DeviceSetupClassesDefinitions and it either belongs to the software component
 * class or passes the manufacturer check on its hardware IDs or manufacturer name. Results are
 * exposed as two lazily computed collections. Reset restarts both and replaces the info sets with
 * new ones.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.DevicesReader;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.Helpers.ManufacturerDefiner;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Services.Collectors.DeviceCollector
{
    public class DevicesCollector : IDevicesCollector
    {
        private readonly IDeviceFactory _deviceFactory;

        private readonly IManufacturerDefiner _manufacturerDefiner;

        private readonly IDevicePropertyGetter _devicePropertyGetter;

        /// <summary>
        /// This field is not readonly because Reset swaps in a new set. The lazy factories read the
        /// field when they run, not when they were created.
        /// </summary>
        private DeviceInfoSet _deviceInfoSet;

        private DeviceInfoSet _deviceInfoSetNotPresent;

        public DevicesCollector(IDeviceFactory deviceFactory, IManufacturerDefiner manufacturerDefiner, IDevicePropertyGetter devicePropertyGetter)
        {
            _deviceFactory = deviceFactory;
            _manufacturerDefiner = manufacturerDefiner;
            _devicePropertyGetter = devicePropertyGetter;
            _deviceInfoSet = new DeviceInfoSet(true);
            _deviceInfoSetNotPresent = new DeviceInfoSet(onlyPresentDevices: false);
            SupportedDevices = new AsyncLazy<ICollection<IDevice>>(() => GetIntelSupportedDevicesAsync(_deviceInfoSet));
            SupportedDevicesIncludingNotPresent = new AsyncLazy<ICollection<IDevice>>(() => GetIntelSupportedDevicesAsync(_deviceInfoSetNotPresent));
        }

        public AsyncLazy<ICollection<IDevice>> SupportedDevices { get; }

        public AsyncLazy<ICollection<IDevice>> SupportedDevicesIncludingNotPresent { get; }

        public void Reset()
        {
            SupportedDevices.Restart();
            SupportedDevicesIncludingNotPresent.Restart();
            _deviceInfoSet = new DeviceInfoSet(true);
            _deviceInfoSetNotPresent = new DeviceInfoSet(onlyPresentDevices: false);
        }

        private async Task<ICollection<IDevice>> GetIntelSupportedDevicesAsync(DeviceInfoSet deviceInfoSet)
        {
            ICollection<IDevice> result;
            List<DeviceInfo> intelDevices;
            try
            {
                // The setup-class filter runs first, so the later checks only see devices of
                // listed classes. Software-component devices are kept whatever their manufacturer.
                intelDevices = (from d in deviceInfoSet.Devices.Where(IsSupportedDevice)
                    where IsSoftwareComponentDevice(d) || IsIntelDevice(d)
                    select d).ToList();
                // The empty case returns early with its own log message, before any factory call.
                if (intelDevices.Count == 0)
                {
                    Logger.Message("No Intel devices were found.");
                    return new List<IDevice>();
                }
                ConcurrentBag<IDevice> supportedDevices = new ConcurrentBag<IDevice>();
                // Devices are created concurrently. If any creation fails, WhenAll throws, and the
                // catch below returns an empty list instead of the devices created so far.
                await Task.WhenAll(intelDevices.Select(async delegate(DeviceInfo devInfo)
                {
                    IDevice item = await _deviceFactory.CreateDeviceAsync(devInfo).ConfigureAwait(continueOnCapturedContext: false);
                    supportedDevices.Add(item);
                })).ConfigureAwait(continueOnCapturedContext: false);
                result = supportedDevices.ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while collecting Intel devices from Device Manager");
                result = new List<IDevice>();
            }
            return result;
        }

        private bool IsIntelDevice(DeviceInfo deviceInfo)
        {
            // Hardware IDs are tried first. The manufacturer name property is read only when the
            // IDs are missing, empty or fail the check.
            ICollection<string> deviceHardwareIds = _devicePropertyGetter.TryGetProperty<ICollection<string>>(DevicePropertiesRepository.DeviceHardwareIds, deviceInfo);
            if (deviceHardwareIds != null && deviceHardwareIds.Count > 0 && _manufacturerDefiner.IsIntelManufacturerId(deviceHardwareIds))
            {
                return true;
            }
            string deviceManufacturer = _devicePropertyGetter.TryGetProperty<string>(DevicePropertiesRepository.DeviceManufacturer, deviceInfo);
            return _manufacturerDefiner.IsIntelManufacturerName(deviceManufacturer);
        }

        private bool IsSupportedDevice(DeviceInfo deviceInfo)
        {
            return DeviceFactory.DeviceSetupClassesDefinitions.Keys.Contains(deviceInfo.ClassGuid);
        }

        private bool IsSoftwareComponentDevice(DeviceInfo deviceInfo)
        {
            // A class GUID that is not in the table counts as not a software component.
            if (!DeviceFactory.DeviceSetupClassesDefinitions.TryGetValue(deviceInfo.ClassGuid, out var value))
            {
                return false;
            }
            return value == DeviceSetupClassType.SoftwareComponent;
        }
    }
}
