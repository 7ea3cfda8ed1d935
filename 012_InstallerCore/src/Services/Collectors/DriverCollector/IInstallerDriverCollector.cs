/*
 * Exposes the installer's own INF files as one AsyncLazy collection of IInfFile.
 */
using Installer.Core.Models;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Collectors.DriverCollector;

public interface IInstallerDriverCollector
{
    AsyncLazy<ICollection<IInfFile>> InstallerInfFiles { get; }
}
