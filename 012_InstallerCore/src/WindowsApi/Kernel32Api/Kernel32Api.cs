/*
 * kernel32 calls the services make: the size a file takes on disk (its clusters, or the compressed
 * or sparse size). Windows-only: on other systems the DLL is missing and the call throws.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Installer.Core.WindowsApi.Kernel32Api
{
    public static class Kernel32Api
    {
        private const uint INVALID_FILE_SIZE = 0xFFFFFFFF;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetCompressedFileSizeW")]
        private static extern uint GetCompressedFileSize(string fileName, out uint fileSizeHigh);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetDiskFreeSpaceW")]
        private static extern bool GetDiskFreeSpace(string rootPathName, out uint sectorsPerCluster, out uint bytesPerSector,
            out uint numberOfFreeClusters, out uint totalNumberOfClusters);

        /// <summary>
        /// The bytes the file takes on its volume: its (compressed) size rounded up to whole clusters.
        /// </summary>
        public static long GetFileSizeOnDisk(string path)
        {
            var fileInfo = new FileInfo(path);
            var root = fileInfo.Directory?.Root.FullName ?? throw new ArgumentException("The path has no root.", nameof(path));

            if (!GetDiskFreeSpace(root, out var sectorsPerCluster, out var bytesPerSector, out _, out _))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            var low = GetCompressedFileSize(fileInfo.FullName, out var high);
            if (low == INVALID_FILE_SIZE)
            {
                var error = Marshal.GetLastWin32Error();
                if (error != 0)
                {
                    throw new Win32Exception(error);
                }
            }

            long clusterSize = sectorsPerCluster * (long)bytesPerSector;
            long size = ((long)high << 32) + low;
            return (size + clusterSize - 1) / clusterSize * clusterSize;
        }
    }
}
