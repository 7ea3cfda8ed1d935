/*
 * Observer that writes each installation status message to the Windows Application event log as an
 * information entry under the source "Installer".
 */
using System;
using System.Diagnostics;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.InstallationHelpers.InstallationStatusInformer
{
    public class EventLogObserver : IInstallationStatusObserver
    {
        public void ReactOnInstallationStatus(string status, params string[] messageParameters)
        {
            try
            {
                const string installerSource = "Installer";
                using (EventLog installerLog = new("Application") { Source = installerSource })
                {
                    installerLog.WriteEntry(status, EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                // Any failure writing the entry is logged and swallowed, so it never interrupts
                // the informer's notification loop.
                Logger.Exception(ex, "Something went wrong while reacting on installation status in EventLog");
            }
        }
    }
}
