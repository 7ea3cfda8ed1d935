/*
 * Reads keys and typed values from the Windows Registry. On a 64-bit system, unless the caller
 * forces 32-bit, it searches the 64-bit view first and then the 32-bit view. GetRegistryKey
 * returns the first view where the path opens. FindSubKeyMultiStringValue walks the direct subkeys
 * of a parent key and reads a multi-string value from each. The typed getters return null for a
 * missing value and throw when the stored kind differs.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System;

namespace DSAIntegration.Controllers
{
    /// <summary>
    /// Controller for reading keys and values from the Windows Registry
    /// </summary>
    class RegistryController
    {
        /// <summary>
        /// Check if we have sub key with the value and correct data
        /// </summary>
        public static bool FindSubKeyMultiStringValue(RegistryHive hive, string parentKey, string childKey, string expectedValue, bool force32Bit = false)
        {
            using (RegistryKey key32 = GetRegistryKey(hive, parentKey, force32Bit))
            {
                if (key32 != null)
                {
                    var subkeyNames = key32.GetSubKeyNames();
                    foreach (string subkeyName in subkeyNames)
                    {
                        // Each subkey is reopened by its full path through GetRegistryKey, so the
                        // same view search order applies.
                        using (RegistryKey subkey = GetRegistryKey(hive, parentKey + "\\" + subkeyName, force32Bit))
                        {
                            if (subkey != null)
                            {
                                var packages = GetMultiStringValue(subkey, childKey);
                                // Contains here is an exact, case-sensitive match on a whole
                                // entry: {"a","b"} matches "b" but not "B" or "a,b".
                                if (packages != null && packages.Contains(expectedValue)) { return true; }
                            }
                        }
                    }
                }
                // Reached when the parent key opens in no view, has no subkeys, or no subkey's
                // value holds the entry.
                return false;
            }
        }

        /// <summary>
        /// Collect string value from registry
        /// </summary> 
        public static string GetStringValue(RegistryKey key, string valueName)
        {
            // GetValue returns null for a value that does not exist, so a missing value gives null
            // rather than an exception.
            Object value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }
            // The kind is checked after the read, so a value stored as another kind, such as
            // DWORD, throws instead of being returned.
            RegistryValueKind kind = key.GetValueKind(valueName);
            if (kind != RegistryValueKind.String)
            {
                throw new InvalidCastException($"{key}\\{valueName} is {kind} not REG_SZ");
            }
            return value as string;
        }

        /// <summary>
        /// Collect multi-string value from registry
        /// </summary> 
        public static string[] GetMultiStringValue(RegistryKey key, string valueName)
        {
            Object value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            RegistryValueKind kind = key.GetValueKind(valueName);
            if (kind != RegistryValueKind.MultiString)
            {
                throw new InvalidCastException($"ValueKind is {kind} not REG_MULTI_SZ for: {key}\\{valueName}");
            }
            return value as string[];
        }

        /// <summary>
        /// Get registry key
        /// </summary> 
        public static RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
        {
            List<RegistryKey> keys = OpenBaseKeyList(hive, force32Bit);
            foreach (RegistryKey aKey in keys)
            {
                // OpenSubKey returns null when the path is absent in this view, so the loop falls
                // through to the next view.
                RegistryKey sk = aKey.OpenSubKey(key, writeAccess);
                if (sk != null)
                {
                    return sk;
                }
            }
            return null;
        }

        /// <summary>
        /// Open base key list for 32/64 bit systems 
        /// </summary> 
        private static List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
        {
            List<RegistryKey> keys = new List<RegistryKey>();

            // On a 64-bit OS without force32Bit, the list is [64-bit, 32-bit], so the 64-bit key
            // wins when both views hold the path.
            if (Environment.Is64BitOperatingSystem && !force32Bit)
            {
                RegistryKey registry64Key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                keys.Add(registry64Key);
            }

            RegistryKey registry32Key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            keys.Add(registry32Key);

            return keys;
        }
    }
}
