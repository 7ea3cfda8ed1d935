/*
 * Reads one Device Manager property of a device through SetupDiGetDevicePropertyW: a first call
 * learns the size, a second fills the buffer, and the value is parsed by its DEVPROP_TYPE with
 * DevicePropertyParsers. A property the device lacks, or of another type than asked for, gives
 * default(T); other failures are logged and give default(T) too.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Utilities.Logging;
using static PInvoke.SetupApi;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;

public class DevicePropertyGetter : IDevicePropertyGetter
{
    // DEVPROP_TYPE_* (devpropdef.h).
    private const uint DevPropTypeUInt32 = 0x07;
    private const uint DevPropTypeGuid = 0x0D;
    private const uint DevPropTypeBoolean = 0x11;
    private const uint DevPropTypeString = 0x12;
    private const uint DevPropTypeStringList = 0x2012;

    public T TryGetProperty<T>(GenericDevicePropertyKey propertyKey, DeviceInfo deviceInfo)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(propertyKey);
            ArgumentNullException.ThrowIfNull(deviceInfo);

            var property = ReadProperty(propertyKey, deviceInfo);
            return property?.Value is T value ? value : default!;
        }
        catch (Exception e)
        {
            Logger.Exception(e, "Something went wrong while reading a device property");
        }

        return default!;
    }

    private static unsafe DeviceProperty? ReadProperty(GenericDevicePropertyKey propertyKey, DeviceInfo deviceInfo)
    {
        var handle = deviceInfo.DeviceInfoSet.Handle;
        var data = deviceInfo.DeviceInfoData;
        var key = propertyKey.PropertyKey;

        if (!SetupDiGetDeviceProperty(handle, &data, &key, out _, null, 0, out var requiredSize, 0))
        {
            var error = Marshal.GetLastWin32Error();
            if (error == DevicePropertyNameKeys.ERROR_NOT_FOUND)
            {
                return null;
            }

            if (error != DevicePropertyNameKeys.ERROR_INSUFFICIENT_BUFFER)
            {
                throw new Win32Exception(error);
            }
        }

        var buffer = Marshal.AllocHGlobal(Math.Max(requiredSize, 1));
        try
        {
            if (!SetupDiGetDeviceProperty(handle, &data, &key, out var propertyType, (byte*)buffer, requiredSize, out requiredSize, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            var size = (uint)requiredSize;
            object? value = propertyType switch
            {
                DevPropTypeString => DevicePropertyParsers.ParseString(buffer, size),
                DevPropTypeStringList => DevicePropertyParsers.ParseStringList(buffer, size),
                DevPropTypeUInt32 => DevicePropertyParsers.ParseUInt32(buffer, size),
                DevPropTypeGuid => DevicePropertyParsers.ParseGuid(buffer, size),
                DevPropTypeBoolean => DevicePropertyParsers.ParseBoolean(buffer, size),
                _ => null,
            };
            return new DeviceProperty(propertyKey, value);
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }
}
