/*
 * Looks under the Active Setup installed components key for two fixed component ids. A media
 * player counts as present when either id has IsInstalled equal to 1.
 */
using System;
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;

namespace Installer.Core.Services.SystemHelpers.MediaPlayerExistenceChecker
{
    public class MediaPlayerExistenceChecker : IMediaPlayerExistenceChecker
    {
        public bool MediaPlayerExists()
        {
            try
            {
                var currentComponentIds = new[]
                {
                    "{22d6f312-b0f6-11d0-94ab-0080c74c7e95}",
                    "{6BF52A52-394A-11d3-B153-00C04F79FAA6}"
                };

                using var regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Active Setup\Installed Components");
                if (regKey != null)
                    foreach (var subKeyName in currentComponentIds)
                    {
                        using var subKey = regKey.OpenSubKey(subKeyName);
                        // A missing subkey or IsInstalled value counts as not installed. A value
                        // that is not an int makes the cast throw, and the catch then returns
                        // false without trying the remaining ids.
                        if (subKey != null)
                            if ((int)(subKey.GetValue("IsInstalled", 0) ?? 0) == 1)
                                return true;
                    }
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while checking if Windows Media Player exists.");
            }

            return false;
        }
    }
}
