namespace Installer.Core.Services.Security.PathSecureLocationChecker;

public interface IPathSecureLocationChecker
{
    bool IsSafeLocation(string? path);
}
