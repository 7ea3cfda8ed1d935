namespace Installer.Core.Services.Security.FileSystemAccessSecurityServices;

/// <summary>
/// Creates a directory that only administrators and the system can change.
/// </summary>
public interface ISecuredDirectoryCreator
{
    /// <summary>Creates the directory (or secures an existing one); hideFilesInside marks it hidden.</summary>
    void CreateDirectory(string path, bool hideFilesInside);
}
