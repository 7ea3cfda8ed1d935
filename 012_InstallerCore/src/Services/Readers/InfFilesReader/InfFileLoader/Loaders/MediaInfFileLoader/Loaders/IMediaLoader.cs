using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.MediaInfFileLoader.Loaders;

/// <summary>
/// Loads a part of a media INF file.
/// </summary>
public interface IMediaLoader
{
    void Load(MediaInfFile mediaInfFile);
}
