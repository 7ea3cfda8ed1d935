/*
 * msi calls: opens a Windows Installer package without installing it and reads its ProductVersion
 * property. Windows-only: elsewhere msi.dll is missing and the version is null.
 */
using System.Runtime.InteropServices;
using System.Text;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.WindowsApi.MsiApi
{
    /// <summary>
    /// Implements IMsiApi with direct msi.dll calls: each GetVersionInfo call opens the package,
    /// asks for the ProductVersion length, reads the value into a buffer of that size and closes
    /// the package handle, returning null on any failure.
    /// </summary>
    public class MsiApi : IMsiApi
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_MORE_DATA = 234;
        /// <summary>
        /// Passed to MsiSetInternalUI so that opening a package shows no installer UI.
        /// </summary>
        private const int INSTALLUILEVEL_NONE = 2;
        /// <summary>
        /// Opens the package ignoring the current machine state.
        /// </summary>
        private const int MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE = 1;
        private const string ProductVersionProperty = "ProductVersion";

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiSetInternalUI(int uiLevel, IntPtr window);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiOpenPackageExW")]
        private static extern int MsiOpenPackageEx(string packagePath, int options, out IntPtr product);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetProductPropertyW")]
        private static extern int MsiGetProductProperty(IntPtr product, string property, StringBuilder? value, ref int valueLength);

        [DllImport("msi.dll")]
        private static extern int MsiCloseHandle(IntPtr handle);

        public string? GetVersionInfo(string filePath)
        {
            // Starts at IntPtr.Zero so the finally block closes a handle only when
            // MsiOpenPackageEx actually produced one.
            var product = IntPtr.Zero;
            try
            {
                MsiSetInternalUI(INSTALLUILEVEL_NONE, IntPtr.Zero);
                var result = MsiOpenPackageEx(filePath, MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE, out product);
                if (result != ERROR_SUCCESS)
                {
                    Logger.Error($"Cannot open the MSI package \"{filePath}\" (error {result}).");
                    return null;
                }

                var length = 0;
                // Size query: with a null buffer and length 0 the call only reports the value
                // length in characters, without the terminating null, so both ERROR_SUCCESS and
                // ERROR_MORE_DATA count as success here.
                result = MsiGetProductProperty(product, ProductVersionProperty, null, ref length);
                if (result != ERROR_SUCCESS && result != ERROR_MORE_DATA)
                {
                    Logger.Error($"Cannot read the {ProductVersionProperty} of \"{filePath}\" (error {result}).");
                    return null;
                }

                // Room for the terminating null: a version such as 1.2.3 reports 5, so the buffer
                // gets 6.
                length++;
                var value = new StringBuilder(length);
                result = MsiGetProductProperty(product, ProductVersionProperty, value, ref length);
                return result == ERROR_SUCCESS ? value.ToString() : null;
            }
            catch (Exception e)
            {
                // Any exception is logged, then the finally block closes the handle and the method
                // returns null below.
                Logger.Exception(e, $"Something went wrong while reading the version of the MSI package \"{filePath}\"");
            }
            finally
            {
                // Runs on every path, including the early returns, so an opened package is closed
                // whichever way the method leaves.
                if (product != IntPtr.Zero)
                {
                    MsiCloseHandle(product);
                }
            }

            return null;
        }
    }
}
