/*
 * The Authenticode check of a task assembly before the scheduler loads it. On Windows it asks
 * WinVerifyTrust; where that is not available (Linux) nothing can be verified and it answers
 * false. It never answers true without a verified signature.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Intel.SUR.Common
{
    public static class DigitalSignature
    {
        public static bool GetSignerInfo(string filePath, SvcLogger logger)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                {
                    logger?.Log(SvcLogger.LogLevel.Error, "Signature check: file not found " + CommonHelper.RemoveUserProfileStrings(filePath));
                    return false;
                }
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    logger?.Log(SvcLogger.LogLevel.Warning, "Signature check: Authenticode verification is not available on this platform; " + CommonHelper.RemoveUserProfileStrings(filePath) + " is not verified");
                    return false;
                }
                int result = VerifyAuthenticode(Path.GetFullPath(filePath));
                if (result != 0)
                {
                    logger?.Log(SvcLogger.LogLevel.Error, string.Format("Signature check failed for {0}: 0x{1:X8}", CommonHelper.RemoveUserProfileStrings(filePath), result));
                }
                return result == 0;
            }
            catch (Exception e)
            {
                logger?.Log(SvcLogger.LogLevel.Error, "Signature check failed: " + e.Message);
                return false;
            }
        }

        #region WinVerifyTrust

        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_VERIFY = 1;
        private const uint WTD_STATEACTION_CLOSE = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)] public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

        private static int VerifyAuthenticode(string filePath)
        {
            var fileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(),
                pcwszFilePath = filePath
            };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf<WINTRUST_DATA>(),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile,
                    dwStateAction = WTD_STATEACTION_VERIFY
                };
                Guid action = WintrustActionGenericVerifyV2;
                IntPtr noWindow = new IntPtr(-1);
                int result = WinVerifyTrust(noWindow, ref action, ref data);
                data.dwStateAction = WTD_STATEACTION_CLOSE;
                WinVerifyTrust(noWindow, ref action, ref data);
                return result;
            }
            finally
            {
                Marshal.DestroyStructure<WINTRUST_FILE_INFO>(pFile);
                Marshal.FreeHGlobal(pFile);
            }
        }

        #endregion
    }
}
