/*
 * Media loader that sets IsAudioDriver from the audio driver definer's check of the INF path.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.AudioDriverDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.MediaInfFileLoader.Loaders;

public class AudioDriverInfoLoader : IMediaLoader
{
    private readonly IAudioDriverDefiner _audioDriverDefiner;

    public AudioDriverInfoLoader(IAudioDriverDefiner audioDriverDefiner)
    {
        _audioDriverDefiner = audioDriverDefiner;
    }
    
    public void Load(MediaInfFile mediaInfFile)
    {
        if (mediaInfFile == null)
        {
            throw new ArgumentNullException(nameof(mediaInfFile));
        }

        // InfFilePath comes from InfFileInfoSet. MediaInfFile.IsIntelAudioDriver combines this
        // flag with IsIntelManufacturer from the base loaders.
        mediaInfFile.IsAudioDriver = _audioDriverDefiner.IsAudioDriver(mediaInfFile.InfFilePath);
    }
}
