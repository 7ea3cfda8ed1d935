using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader.Loaders;

/// <summary>
/// Loads a part of a display INF file.
/// </summary>
public interface IDisplayLoader
{
    void Load(DisplayInfFile displayInfFile);
}
