/*
 * Resolves resource subdirectories inside the driver package directory provided by the installer
 * locator. Each lookup returns null when the package directory is null or missing, or when the
 * subdirectory does not exist, so callers must handle null rather than catch exceptions.
 */
using System;
using System.IO;
using Installer.Core.Services.Locators.InstallerLocator;

namespace Installer.Core.Services.Locators.ExtrasLocator
{
    public class ExtrasLocator : IExtrasLocator
    {
        private readonly IInstallerLocator _installerLocator;

        public ExtrasLocator(IInstallerLocator installerLocator)
        {
            // The locator is required; a null one fails at construction rather than on the first
            // lookup.
            _installerLocator = installerLocator ?? throw new ArgumentNullException(nameof(installerLocator));
        }

        public virtual DirectoryInfo LocateExtrasDirectory()
        {
            // Asked anew on every call, so the result follows the installer locator's current
            // answer.
            DirectoryInfo sourceDir = _installerLocator.LocateDriverPackageDirectory();
            if (sourceDir == null || !sourceDir.Exists)
            {
                return null;
            }

            string extrasResourcesDirPath = Path.Combine(sourceDir.FullName, Constants.InstallerExtrasResourcesSourceSubDirectory);
            if (!Directory.Exists(extrasResourcesDirPath))
            {
                return null;
            }

            return new DirectoryInfo(extrasResourcesDirPath);
        }

        public DirectoryInfo LocateShaderBinariesDirectory()
        {
            DirectoryInfo sourceDir = _installerLocator.LocateDriverPackageDirectory();
            if (sourceDir == null || !sourceDir.Exists)
            {
                return null;
            }

            // Joined with the system's separator (a "\" inside one name is no separator on Linux).
            string shaderBinariesResourcesDirRelativePath = Path.Combine("Resources", "PrebuiltShaderBinaries");
            // E.g. a package at D:\pkg gives D:\pkg\Resources\PrebuiltShaderBinaries on Windows.
            string shaderBinariesResourcesDirPath = Path.Combine(sourceDir.FullName, shaderBinariesResourcesDirRelativePath);
            if (!Directory.Exists(shaderBinariesResourcesDirPath))
            {
                return null;
            }

            DirectoryInfo drvDir = new(shaderBinariesResourcesDirPath);
            return drvDir;
        }
    }
}
