namespace Installer.Core.Services.SystemHelpers.MediaPlayerExistenceChecker;

public interface IMediaPlayerExistenceChecker
{
    bool MediaPlayerExists();
}
