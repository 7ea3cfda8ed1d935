namespace Installer.Core.Models.Enums;

/// <summary>
/// How the installer was started, told by its parent processes.
/// </summary>
public enum StartUpType
{
    Undefined,
    WindowsExplorer,
    CommandLinePrompt,
    WindowsPowerShell,
    DebugVisualStudio
}
