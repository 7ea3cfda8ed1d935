/*
 * Fallback ordering for INF files when no type-specific selector applies: it keeps every non-null
 * file of any type and orders them newest first, with the device used only in the failure log
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.DeviceInfFileMatcher.InstallerInfSelector.Selectors
{
    public class GeneralClassSelector : IGeneralClassSelector
    {
        public ICollection<IInfFile> GetMatchingInfFilesForDevice(IDevice device, IEnumerable<IInfFile> availableInfFiles)
        {
            try
            {
                return SortInfFiles(availableInfFiles).ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while finalizing collection of the available INF files for graphics device: {device?.DisplayName ?? "NULL"}.");
            }

            return new List<IInfFile>();
        }

        private static IEnumerable<IInfFile> SortInfFiles(IEnumerable<IInfFile> infFiles)
        {
            // Sorts by Version descending, then by file name without extension descending, e.g.
            // a.inf and b.inf with equal versions yield b first.
            return infFiles.Where(inf => inf != null).OrderByDescending(inf => inf.Version).ThenByDescending(inf => Path.GetFileNameWithoutExtension(inf.InfFilePath)).ToList();
        }
    }
}
