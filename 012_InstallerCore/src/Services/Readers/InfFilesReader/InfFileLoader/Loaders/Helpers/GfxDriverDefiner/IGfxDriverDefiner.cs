namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.GfxDriverDefiner;

public interface IGfxDriverDefiner
{
    bool IsGfxDriver(string infFilePath);
}
