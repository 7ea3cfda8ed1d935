using System.ComponentModel;
using System.Runtime.InteropServices;
using PInvoke;
using static PInvoke.SetupApi;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi
{
    /// <summary>
    /// The devices of all setup classes as Device Manager lists them (SetupDiGetClassDevs). The set
    /// is opened when its handle or devices are first asked for, not when it is created.
    /// </summary>
    public class DeviceInfoSet : IDisposable
    {
        private readonly bool _onlyPresentDevices;
        private readonly bool _includeDriverStoreDrivers;
        private SafeDeviceInfoSetHandle? _handle;
        private IReadOnlyList<DeviceInfo>? _devices;
        private bool _disposed;

        /// <param name="onlyPresentDevices">Only the devices that are connected now (DIGCF_PRESENT).</param>
        /// <param name="includeDriverStoreDrivers">
        /// The set serves the driver store's class-driver list: DriverInfoSet builds that list on this
        /// set's handle (SetupDiBuildDriverInfoList without a device), so the set opens as any other.
        /// </param>
        public DeviceInfoSet(bool onlyPresentDevices = true, bool includeDriverStoreDrivers = false)
        {
            _onlyPresentDevices = onlyPresentDevices;
            _includeDriverStoreDrivers = includeDriverStoreDrivers;
        }

        public SafeDeviceInfoSetHandle Handle
        {
            get
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                return _handle ??= Open();
            }
        }

        public IReadOnlyList<DeviceInfo> Devices => _devices ??= EnumerateDevices();

        private SafeDeviceInfoSetHandle Open()
        {
            var flags = GetClassDevsFlags.DIGCF_ALLCLASSES;
            if (_onlyPresentDevices)
            {
                flags |= GetClassDevsFlags.DIGCF_PRESENT;
            }

            var handle = SetupDiGetClassDevs(IntPtr.Zero, null, IntPtr.Zero, flags);
            if (handle.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return handle;
        }

        private IReadOnlyList<DeviceInfo> EnumerateDevices()
        {
            var devices = new List<DeviceInfo>();
            for (var index = 0; ; index++)
            {
                var data = SP_DEVINFO_DATA.Create();
                if (!SetupDiEnumDeviceInfo(Handle, index, ref data))
                {
                    var error = Marshal.GetLastWin32Error();
                    if (error is not (0 or DevicePropertyNameKeys.ERROR_NO_MORE_ITEMS))
                    {
                        throw new Win32Exception(error);
                    }

                    return devices;
                }

                devices.Add(new DeviceInfo(this, data));
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _handle?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
