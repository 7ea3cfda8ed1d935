/*
 * Treats the machine as a server edition when the ProductName registry value contains the
 * case-sensitive text Server. A missing key, a missing value or a non-string value gives false.
 */
using System;
using Microsoft.Win32;

namespace Installer.Core.Services.SystemHelpers.SystemDeterminer
{
    public class SystemDeterminer : ISystemDeterminer
    {
        public bool IsAnyWindowsServer()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            if (key != null)
                if (key.GetValue("ProductName") is string productName)
                    if (productName.Contains("Server") || productName.Contains("Windows Server"))
                        return true;

            return false;
        }
    }
}
