/*
 * Pairs a device property key, which must not be null, with its already parsed value, which may be
 * null; neither can change after construction.
 */
using System;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi
{
    /// <summary>
    /// A property of a Device together with its key.
    /// </summary>
    public class DeviceProperty
    {
        public DeviceProperty(GenericDevicePropertyKey key, object value)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Value = value;
        }

        public GenericDevicePropertyKey Key { get; }

        public object Value { get; }
    }
}
