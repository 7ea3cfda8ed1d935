using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader;

public interface IInfFileFactory
{
    Task<ICollection<IInfFile>> CreateInfFilesFromPathsAsync(IEnumerable<string> infFilePaths);
    Task<IInfFile?> CreateInfFileAsync(string infFilePath);
    Task<IInfFile?> CreateInfFileAsync(InfFileInfoSet infFileInfo);
}
