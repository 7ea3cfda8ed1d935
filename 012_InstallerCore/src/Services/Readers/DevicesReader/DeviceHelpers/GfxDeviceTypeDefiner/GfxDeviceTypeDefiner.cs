/*
 * Classifies a graphics adapter as integrated, discrete or unknown by reading one DWORD value,
 * InstallDrvType, from the device's registry. The value is described as an INF-style add-registry
 * entry, so the registry operation manager can resolve it for the given device. Any failure is
 * logged, and the result becomes Unknown.
 */
using System;
using System.Collections.Generic;
using Installer.Core.Managers.RegistryEditorOperation;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;
using static System.String;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.GfxDeviceTypeDefiner
{
    public class GfxDeviceTypeDefiner : IGfxDeviceTypeDefiner
    {
        /// <summary>
        /// The fields follow the INF AddReg order: root, subkey, value name, type and data. HKR
        /// with an empty subkey refers to the device's own key.
        /// </summary>
        private static readonly AddRegistryEntry InstallDrvTypeRegEntry = new AddRegistryEntry(
            new DirectiveBase(Empty, Empty, new List<string>
            {
               "HKR", string.Empty, "InstallDrvType", "%REG_DWORD%", "0"
            }));

        public GfxDeviceType Define(IDevice device)
        {
            try
            {
                var manager = new RegistryEditorOperationManager(device);

                // The cast to int? turns a missing value into null. A result that is neither null
                // nor a boxed int throws InvalidCastException and ends in the catch.
                var installationTypeValue = (int?) manager.ReadRegistryKey(InstallDrvTypeRegEntry, DDInstallSectionType.Main);

                // A value of 0 and a missing value both count as integrated, and 1 counts as
                // discrete. Any other number, such as 2, gives Unknown.
                return installationTypeValue switch
                {
                    0 or null => GfxDeviceType.Integrated,
                    1 => GfxDeviceType.Discrete,
                    _ => GfxDeviceType.Unknown
                };
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so callers always get a type back.
                Logger.Exception(ex, "Something went wrong while defining graphics device type.");
            }

            return GfxDeviceType.Unknown;
        }
    }
}
