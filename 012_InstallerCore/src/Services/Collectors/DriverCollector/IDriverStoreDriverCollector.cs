/*
 * Exposes the driver store's Intel INF files as one AsyncLazy collection, which
 * DriverStoreInfFileSelector awaits, with a Reset beside it.
 */
using Installer.Core.Models;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Collectors.DriverCollector;

public interface IDriverStoreDriverCollector
{
    AsyncLazy<ICollection<IInfFile>> IntelInfFiles { get; }
    void Reset();
}
