/*
 * Finds the path of the installer executable and, from it, the driver package directory. When
 * running as bootstrapper, it uses the parent process's main module if that file exists; otherwise
 * it uses the current process's main module. An exception is logged and gives null, and
 * LocateDriverPackageDirectory then returns null too.
 */
using System;
using System.Diagnostics;
using System.IO;
using Installer.Core.Extensions;
using Installer.Core.Services.AppStartupDefiner;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Locators.InstallerLocator
{
    public class InstallerLocator : IInstallerLocator
    {
        private IAppStartupTypeDefiner _appStartupTypeDefiner;

        public InstallerLocator(IAppStartupTypeDefiner appStartupTypeDefiner)
        {
            _appStartupTypeDefiner = appStartupTypeDefiner;
        }

        /// <summary>
        /// Provides DirectoryInfo to known location of the Driver Package directory (where the installer executable is located).
        /// </summary>
        public DirectoryInfo LocateDriverPackageDirectory()
        {
            var installerFileName = GetInstallerFileName();
            if (installerFileName == null)
            {
                return null;
            }
            // FileInfo.Directory is returned even when that folder doesn't exist, so callers check
            // Exists.
            var fileInfo = new FileInfo(installerFileName);
            return fileInfo.Directory;
        }

        public string GetInstallerFileName()
        {
            try
            {
                var currentProcess = Process.GetCurrentProcess();
                if (_appStartupTypeDefiner.IsBootstrapper())
                {
                    // If the parent or its module gives null, File.Exists is false and control
                    // falls through to the current process. If reading the module throws instead,
                    // the catch returns null and the current process is not tried.
                    var installerFromParentFileName = currentProcess.Parent()?.MainModule?.FileName;
                    if (File.Exists(installerFromParentFileName))
                    {
                        // Return Path of the Installer.exe:
                        return installerFromParentFileName;
                    }

                }

                var installerFromCurrentProcessFileName = currentProcess.MainModule?.FileName;
                
                if (installerFromCurrentProcessFileName != null)
                {
                    // Return Path of the Installer.exe:
                    return installerFromCurrentProcessFileName;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            return null;
        }
    }
}
