namespace Installer.Core.Services.SystemHelpers.SystemDeterminer;

public interface ISystemDeterminer
{
    bool IsAnyWindowsServer();
}
