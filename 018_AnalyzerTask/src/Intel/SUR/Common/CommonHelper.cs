/*
 * Small shared services of the analyzers: the report field delimiter and timestamp formats,
 * report file names, SHA-256 hashes, registry values (Windows only; elsewhere they answer
 * null/false), file deletion and in-use checks, ${SUR_BIN} path expansion and masking of the
 * user's profile path and name in logged text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Intel.SUR.Common
{
    public static class CommonHelper
    {
        public const char Delimiter = '\x0001';
        public const string SqlQueryTimestampFormat = "%Y-%m-%d %H:%M:%S";
        public const string DCAReportTimestampFormat = "yyyy-MM-dd HH:mm:ss";
        public const string DCAReportTimestampMsFormat = "yyyy-MM-dd HH:mm:ss.fff";
        public const string DCAFileTimeFormat = "yyyyMMddHHmmss";
        public const string SurBinToken = "${SUR_BIN}";

        public static string ToDCAReportString(DateTime time)
        {
            return time.ToString(DCAReportTimestampFormat, CultureInfo.InvariantCulture);
        }

        public static string ToDCAReportStringMs(DateTime time)
        {
            return time.ToString(DCAReportTimestampMsFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// prefix + separator + UTC time (yyyyMMddHHmmss) + extension, e.g. V8BATT_20240102030405.V8.
        /// </summary>
        public static string GenerateDCAStandardFilename(string prefix, string extension, string separator)
        {
            return prefix + separator + DateTime.UtcNow.ToString(DCAFileTimeFormat, CultureInfo.InvariantCulture) + extension;
        }

        /// <summary>Hex SHA-256 of the data.</summary>
        public static string GetHash(byte[] data)
        {
            return Convert.ToHexString(SHA256.HashData(data ?? Array.Empty<byte>()));
        }

        /// <summary>Hex SHA-256 of the text's UTF-8 bytes.</summary>
        public static string GetHash(string text)
        {
            return GetHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static bool VerifyHash(byte[] data, string expectedHash)
        {
            if (data == null || string.IsNullOrWhiteSpace(expectedHash))
            {
                return false;
            }
            return string.Equals(GetHash(data), expectedHash.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public static string GetRegistryKeyValue(RegistryHive hive, RegistryView view, string subKey, string valueName, SvcLogger logger)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = baseKey.OpenSubKey(subKey ?? string.Empty))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    return value == null ? null : value.ToString();
                }
            }
            catch (Exception e)
            {
                logger?.Log(SvcLogger.LogLevel.Warning, "Cannot read registry value " + subKey + "\\" + valueName + ": " + e.Message);
                return null;
            }
        }

        public static bool SetRegistryKeyValue(RegistryHive hive, RegistryView view, string subKey, string valueName, string value, SvcLogger logger)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = baseKey.CreateSubKey(subKey))
                {
                    key.SetValue(valueName, value, RegistryValueKind.String);
                    return true;
                }
            }
            catch (Exception e)
            {
                logger?.Log(SvcLogger.LogLevel.Warning, "Cannot write registry value " + subKey + "\\" + valueName + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Deletes the file if it is there; failures are logged, never thrown.</summary>
        public static bool SafeDeleteFile(string path, SvcLogger logger = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception e)
            {
                logger?.Log(SvcLogger.LogLevel.Warning, "Cannot delete " + RemoveUserProfileStrings(path) + ": " + e.Message);
                return false;
            }
        }

        /// <summary>True when another writer holds the file open (it cannot be opened exclusively).</summary>
        public static bool IsFileInUse(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                }
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// Expands ${SUR_BIN} (any case) to the folder of the running binaries and turns '\' into
        /// this platform's separator: ${SUR_BIN}\Wifi.dll becomes &lt;bin folder&gt;/Wifi.dll on Linux.
        /// </summary>
        public static string ProcessPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }
            string result = path.Trim();
            int index = result.IndexOf(SurBinToken, StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                string binFolder = AppContext.BaseDirectory.TrimEnd('\\', '/');
                result = result.Substring(0, index) + binFolder + result.Substring(index + SurBinToken.Length);
            }
            if (Path.DirectorySeparatorChar != '\\')
            {
                result = result.Replace('\\', Path.DirectorySeparatorChar);
            }
            return result;
        }

        /// <summary>
        /// Masks the current user's profile folder as %USERPROFILE% and the user name as %USERNAME%.
        /// </summary>
        public static string RemoveUserProfileStrings(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // One pass (the profile path tried first), so a mask is never masked again.
            string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).TrimEnd('\\', '/');
            string user = Environment.UserName;
            var parts = new System.Collections.Generic.List<string>();
            if (profile.Length > 1) parts.Add(Regex.Escape(profile));
            if (!string.IsNullOrEmpty(user)) parts.Add(Regex.Escape(user));
            if (parts.Count == 0)
            {
                return text;
            }
            text = Regex.Replace(text, string.Join("|", parts),
                m => string.Equals(m.Value, profile, StringComparison.OrdinalIgnoreCase) ? "%USERPROFILE%" : "%USERNAME%",
                RegexOptions.IgnoreCase);
            return text;
        }
    }
}
