namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.AudioDriverDefiner;

public interface IAudioDriverDefiner
{
    bool IsAudioDriver(string infFilePath);
}
