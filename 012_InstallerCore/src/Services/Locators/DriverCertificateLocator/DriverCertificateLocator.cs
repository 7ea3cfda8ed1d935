/*
 * Finds the driver catalog file named by an INF's Version section, looked up in the same directory
 * as the INF. Each missing piece (the INF on disk, the CatalogFile entry, the directory, the
 * catalog on disk) logs an error and returns null, as does any exception, so callers see only a
 * path or null.
 */
using System;
using System.IO;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Locators.DriverCertificateLocator
{
    public class DriverCertificateLocator : IDriverCertificateLocator
    {
        public string GetDriverCertificateLocation(IInfFile infFile)
        {
            try
            {
                // This throw is caught below, so a null infFile is logged and yields null.
                if (infFile == null)
                {
                    throw new ArgumentNullException(nameof(infFile));
                }

                if (infFile.InfFilePath == null || !File.Exists(infFile.InfFilePath))
                {
                    Logger.Error("Cannot locate driver certificate. Missing INF file path.");
                    return null;
                }

                string catalogFile = infFile.VersionSection?.CatalogFile;
                if (catalogFile == null)
                {
                    Logger.Error("Cannot locate driver certificate. Missing \"CatalogFile\" in Version section of INF file.");
                    return null;
                }

                string infDirectoryPath = new FileInfo(infFile.InfFilePath).DirectoryName;
                if (infDirectoryPath == null)
                {
                    Logger.Error($"Invalid directory INF file. \"{infFile.InfFilePath}\"");
                    return null;
                }

                // E.g. D:\pkg\drv.inf with CatalogFile drv.cat gives D:\pkg\drv.cat; a rooted
                // CatalogFile value replaces the directory entirely, as Path.Combine does.
                string cerFilePath = Path.Combine(infDirectoryPath, catalogFile);
                if (!File.Exists(cerFilePath))
                {
                    Logger.Error($"Cannot locate driver certificate. File does not exist. Path = \"{cerFilePath}\".");
                    return null;
                }

                return cerFilePath;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong during getting driver certificate location");
            }

            return null;
        }
    }
}
