/*
 * dbghelp's MiniDumpWriteDump: writes a dump of a running process to a file. Windows-only:
 * elsewhere dbghelp.dll is missing and no dump is written.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Installer.Core.Utilities.Logging;
using Microsoft.Win32.SafeHandles;

namespace Installer.Core.WindowsApi.DbghelpApi
{
    public class DbghelpApi : IDbhelpApi
    {
        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr process, uint processId, SafeFileHandle file, MINIDUMP_TYPE dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        public bool CollectMiniDump(Process process, string dumpFileFullName, MINIDUMP_TYPE dumpType)
        {
            try
            {
                using var dumpFile = new FileStream(dumpFileFullName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                if (MiniDumpWriteDump(process.Handle, (uint)process.Id, dumpFile.SafeFileHandle, dumpType, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                {
                    return true;
                }

                Logger.Error($"MiniDumpWriteDump failed with error {Marshal.GetLastWin32Error()}.");
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while writing the memory dump \"{dumpFileFullName}\"");
            }

            return false;
        }
    }
}
