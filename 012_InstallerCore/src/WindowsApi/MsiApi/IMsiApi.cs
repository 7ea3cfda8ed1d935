namespace Installer.Core.WindowsApi.MsiApi;

/// <summary>
/// Reads properties of Windows Installer packages.
/// </summary>
public interface IMsiApi
{
    /// <summary>The ProductVersion of the .msi package, or null when it cannot be read.</summary>
    string? GetVersionInfo(string filePath);
}
