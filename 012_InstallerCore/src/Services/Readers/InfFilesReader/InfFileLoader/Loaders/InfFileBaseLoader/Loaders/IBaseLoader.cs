using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders;

/// <summary>
/// Loads a part every INF file has.
/// </summary>
public interface IBaseLoader
{
    void LoadProperty(InfFileBase infFile);
}
