using PInvoke;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi
{
    /// <summary>
    /// One device of a <see cref="DeviceInfoSet"/>: its SP_DEVINFO_DATA and setup class.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(DeviceInfoSet deviceInfoSet, SetupApi.SP_DEVINFO_DATA deviceInfoData)
        {
            DeviceInfoSet = deviceInfoSet ?? throw new ArgumentNullException(nameof(deviceInfoSet));
            DeviceInfoData = deviceInfoData;
        }

        /// <summary>The set the device belongs to; its handle must stay open while the device is used.</summary>
        public DeviceInfoSet DeviceInfoSet { get; }

        public SetupApi.SP_DEVINFO_DATA DeviceInfoData { get; }

        public Guid ClassGuid => DeviceInfoData.ClassGuid;
    }
}
