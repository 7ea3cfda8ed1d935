/*
 * Resolves the registry place of an INF AddReg-style entry for one device and reads its value.
 * HKR means the device's own key: the driver (software) key for the main install section, the
 * hardware key's Device Parameters for the .HW section. Windows-only (the registry).
 */
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Microsoft.Win32;

namespace Installer.Core.Managers.RegistryEditorOperation
{
    public class RegistryEditorOperationManager
    {
        private const string ClassKeyPath = @"SYSTEM\CurrentControlSet\Control\Class";
        private const string EnumKeyPath = @"SYSTEM\CurrentControlSet\Enum";
        private const string DeviceParametersKeyName = "Device Parameters";

        private readonly IDevice _device;

        public RegistryEditorOperationManager(IDevice device)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
        }

        /// <summary>
        /// The value the entry names, or null when its key or value does not exist.
        /// </summary>
        public object? ReadRegistryKey(AddRegistryEntry registryEntry, DDInstallSectionType sectionType)
        {
            ArgumentNullException.ThrowIfNull(registryEntry);
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException("The registry is Windows-only.");
            }

            var (root, keyPath) = ResolveKey(registryEntry, sectionType);
            using var key = root.OpenSubKey(keyPath, writable: false);
            return key?.GetValue(registryEntry.ValueEntryName ?? string.Empty);
        }

        private (RegistryKey Root, string KeyPath) ResolveKey(AddRegistryEntry registryEntry, DDInstallSectionType sectionType)
        {
            var subKey = registryEntry.SubKey ?? string.Empty;
            switch (registryEntry.RegRoot?.ToUpperInvariant())
            {
                case "HKR":
                    var deviceKey = sectionType == DDInstallSectionType.HW
                        ? JoinKey(JoinKey(EnumKeyPath, _device.DeviceInstancePath ?? throw new InvalidOperationException("The device has no instance path.")), DeviceParametersKeyName)
                        : JoinKey(ClassKeyPath, _device.DriverKey ?? throw new InvalidOperationException("The device has no driver key."));
                    return (Registry.LocalMachine, JoinKey(deviceKey, subKey));
                case "HKLM":
                    return (Registry.LocalMachine, subKey);
                case "HKCU":
                    return (Registry.CurrentUser, subKey);
                case "HKCR":
                    return (Registry.ClassesRoot, subKey);
                case "HKU":
                    return (Registry.Users, subKey);
                default:
                    throw new NotSupportedException($"The registry root is not supported. Root = \"{registryEntry.RegRoot ?? "NULL"}\".");
            }
        }

        private static string JoinKey(string key, string subKey) => string.IsNullOrEmpty(subKey) ? key : key + "\\" + subKey;
    }
}
