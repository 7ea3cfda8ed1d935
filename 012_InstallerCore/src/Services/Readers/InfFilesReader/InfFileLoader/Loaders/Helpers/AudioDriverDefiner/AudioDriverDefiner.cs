/*
 * Treats an INF path as an audio driver when it ends with any name in
 * Constants.AudioDriverInfFileNames.
 */
using System;
using System.Linq;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.AudioDriverDefiner
{
    public class AudioDriverDefiner : IAudioDriverDefiner
    {
        public bool IsAudioDriver(string infFilePath)
        {
            // The null check sits inside the lambda, so a null path throws only if the name list
            // has entries; the match is a case-insensitive suffix test.
            return Constants.AudioDriverInfFileNames
                .Any(n => (infFilePath ?? throw new ArgumentException("The provided path of the INF file is NULL.")).EndsWith(n, StringComparison.OrdinalIgnoreCase));
        }
    }
}
