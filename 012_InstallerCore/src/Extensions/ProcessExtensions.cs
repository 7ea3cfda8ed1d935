using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Installer.Core.Extensions
{
    /// <summary>
    /// Process helpers.
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// The parent process, or null when it has ended, cannot be read or is not known; never throws.
        /// </summary>
        public static Process? Parent(this Process process)
        {
            try
            {
                var parentId = GetParentProcessId(process);
                if (parentId <= 0)
                {
                    return null;
                }

                var parent = Process.GetProcessById(parentId);
                // A parent that ended may have left its id to a newer process.
                if (parent.StartTime <= process.StartTime)
                {
                    return parent;
                }

                parent.Dispose();
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static int GetParentProcessId(Process process)
        {
            if (OperatingSystem.IsWindows())
            {
                var info = new PROCESS_BASIC_INFORMATION();
                var status = NtQueryInformationProcess(process.Handle, 0, ref info, Marshal.SizeOf(info), out _);
                return status == 0 ? (int)info.InheritedFromUniqueProcessId : 0;
            }

            // /proc/<pid>/stat: "pid (comm) state ppid ..."; comm may hold spaces and parentheses.
            var stat = File.ReadAllText($"/proc/{process.Id}/stat");
            var fields = stat[(stat.LastIndexOf(')') + 2)..].Split(' ');
            return int.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
            ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);
    }
}
