/*
 * Turns an INF file name into its DriverStore path through the SetupApi wrapper and returns that
 * path only if the file exists there. A null name, a missing file or any thrown error gives null,
 * and errors are logged.
 */
using System;
using System.IO;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceDriverStoreLocator
{
    public class DeviceDriverStoreLocator : IDeviceDriverStoreLocator
    {
        public string Locate(string deviceInfName)
        {
            try
            {
                // The null check throws inside the try, so the caller gets a logged null instead
                // of the exception.
                if (deviceInfName == null)
                {
                    throw new ArgumentNullException(nameof(deviceInfName));
                }

                // Check the location of the .inf file in DriverStore:
                string infDriverStoreLocation = SetupApi.GetInfDriverStoreLocation(deviceInfName);
                if (File.Exists(infDriverStoreLocation))
                {
                    return infDriverStoreLocation;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while locating device in DriverStore.");
            }
            return null;
        }
    }
}
