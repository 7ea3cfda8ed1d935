using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders;

/// <summary>
/// Loads the parts of the INF files of one setup class (LoaderTarget).
/// </summary>
public interface ILoader
{
    DeviceSetupClassType LoaderTarget { get; }
    void Load(IInfFile infFile);
}
