/*
 * Selector for media-class INF files, matched through TargetInfFileType; it narrows the given
 * files to MediaInfFile instances and orders them newest first, returning an empty list after
 * logging if anything throws.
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
    public class MediaClassSelector : IClassSelector
    {
        public Type TargetInfFileType => typeof(MediaInfFile);

        public ICollection<IInfFile> GetMatchingInfFilesForDevice(IDevice device, IEnumerable<IInfFile> availableInfFiles)
        {
            try
            {
                // The `is` test drops both null entries and files of other INF types before
                // sorting; the result is cast back to IInfFile for the shared return type.
                return SortInfFiles(availableInfFiles.Where(inf => inf is MediaInfFile).Cast<MediaInfFile>()).Cast<IInfFile>().ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while finalizing collection of the available INF files for media device: {device?.DisplayName ?? "NULL"}.");
            }

            return new List<IInfFile>();
        }

        private static IEnumerable<MediaInfFile> SortInfFiles(IEnumerable<MediaInfFile> infFiles)
        {
            // Same ordering as the general selector: Version descending, with ties broken by file
            // name without extension, descending.
            return infFiles.Where(inf => inf != null).OrderByDescending(inf => inf.Version).ThenByDescending(inf => Path.GetFileNameWithoutExtension(inf.InfFilePath)).ToList();
        }
    }
}
