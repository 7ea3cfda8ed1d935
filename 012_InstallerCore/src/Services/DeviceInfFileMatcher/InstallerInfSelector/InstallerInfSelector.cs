/*
 * Picks the installer INF files that suit one device and passes them to a class-specific selector
 * for final filtering and ordering. The public method awaits the collector's INF list, drops
 * extension INFs, and keeps only files the compatibility validator says support the device. The
 * private method then chooses a selector by the runtime type of the first remaining file. Any
 * exception on this path, including a null device or an ambiguous selector, is logged and turns
 * into an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Services.Collectors.DriverCollector;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.DeviceInfFileMatcher.InstallerInfSelector.Selectors;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.DeviceInfFileMatcher.InstallerInfSelector
{
    public class InstallerInfSelector : IInstallerInfSelector
    {
        /// <summary>
        /// Selectors match by exact equality of TargetInfFileType with a file's runtime type, so
        /// one targeting a base type does not match derived types.
        /// </summary>
        private readonly IEnumerable<IClassSelector> _installerInfSelectors;
        private readonly IGeneralClassSelector _generalClassSelector;
        private readonly IInstallerDriverCollector _installerDriverCollector;
        private readonly ICompatibilityValidationManager _compatibilityValidationManager;

        public InstallerInfSelector(IEnumerable<IClassSelector> installerInfSelectors, IGeneralClassSelector generalClassSelector, IInstallerDriverCollector installerDriverCollector, ICompatibilityValidationManager compatibilityValidationManager)
        {
            _installerInfSelectors = installerInfSelectors;
            _generalClassSelector = generalClassSelector;
            _installerDriverCollector = installerDriverCollector;
            _compatibilityValidationManager = compatibilityValidationManager;
        }

        public async Task<ICollection<IInfFile>> GetMatchingInfFilesForDeviceAsync(IDevice device)
        {
            try
            {
                if (device == null)
                {
                    throw new ArgumentNullException(nameof(device));
                }

                // The `is not` test also removes any subclass of ExtensionInfFile.
                List<IInfFile> installerInfFiles = (await _installerDriverCollector.InstallerInfFiles).Where(i => i is not ExtensionInfFile).ToList();
                List<IInfFile> compatibleInfFiles = _compatibilityValidationManager.SelectInfsThatSupportDevice(device, installerInfFiles).ToList();
                // Goes on only when the first compatible file exists and is not null; otherwise
                // the empty list below is returned.
                if (compatibleInfFiles.FirstOrDefault()?.GetType() != null)
                {
                    return GetMatchingInfFilesDependingOnClassSelector(device, compatibleInfFiles);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong getting matching INF files for device.");
            }

            return new List<IInfFile>();
        }

        private ICollection<IInfFile> GetMatchingInfFilesDependingOnClassSelector(IDevice device, ICollection<IInfFile> infFiles)
        {
            // Only the first file's type decides the selector, which then receives the whole list;
            // MediaClassSelector, for one, drops entries that are not MediaInfFile.
            Type matchingInfFilesType = infFiles.FirstOrDefault()?.GetType();
            if (matchingInfFilesType != null)
            {
                List<IClassSelector> foundSelectors = _installerInfSelectors.Where(s => s.TargetInfFileType == matchingInfFilesType).ToList();
                int foundSelectorsCount = foundSelectors.Count;
                switch (foundSelectorsCount)
                {
                    case 1:
                        return foundSelectors.First().GetMatchingInfFilesForDevice(device, infFiles);
                    case 0:
                        return _generalClassSelector.GetMatchingInfFilesForDevice(device, infFiles);
                    default:
                        // Two or more selectors for the same type throw here; the public method
                        // catches this and returns an empty list.
                        throw new InvalidOperationException($"Found more than 1 suitable selector for device of type: Device type: \"{device.GetType()}\", Inf type: \"{matchingInfFilesType}\".");
                }
            }

            return new List<IInfFile>();
        }
    }
}
