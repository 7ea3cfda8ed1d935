/*
 * Looks for the manifest under its configured file name directly inside the driver package
 * directory reported by the installer locator. The full path is returned only when both that
 * directory and the file exist. In every other case, including any logged exception, the result is
 * null.
 */
using System;
using System.IO;
using Installer.Core.Services.Locators.InstallerLocator;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Locators.MupFileLocator
{
    public class MupFileLocator : IMupFileLocator
    {
        private readonly IInstallerLocator _installerLocator;

        public MupFileLocator(IInstallerLocator installerLocator)
        {
            _installerLocator = installerLocator;
        }

        public string Locate()
        {
            try
            {
                var driverPackageDirectory = _installerLocator.LocateDriverPackageDirectory();
                // A null directory means the installer path could not be resolved.
                if (driverPackageDirectory == null || !driverPackageDirectory.Exists)
                {
                    return null;
                }

                var filePath = Path.Combine(driverPackageDirectory.FullName, Constants.MupFileName);

                if (File.Exists(filePath))
                {
                    return filePath;
                }

            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while locating mup.xml file.");
            }

            return null;
        }

    }
}
