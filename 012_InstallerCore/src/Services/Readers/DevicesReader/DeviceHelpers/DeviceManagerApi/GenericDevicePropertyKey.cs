/*
 * Wraps a SetupApi DEVPROPKEY built from a category GUID and a numeric property id; the
 * constructor sets the key once and exposes it as a readonly field for native calls.
 */
using System;
using PInvoke;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi
{
    /// <summary>
    /// Wrapper on DEVPROPERTY so our api is cross platform.
    /// </summary>
    public sealed class GenericDevicePropertyKey
    {
        public readonly SetupApi.DEVPROPKEY PropertyKey;
        
        public GenericDevicePropertyKey(Guid propertyCategory, uint propertyId)
        {
            this.PropertyKey = new SetupApi.DEVPROPKEY()
            {
                fmtid = propertyCategory,
                pid = propertyId,
            };
        }
    }
}
