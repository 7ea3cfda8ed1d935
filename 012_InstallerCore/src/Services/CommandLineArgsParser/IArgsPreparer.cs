namespace Installer.Core.Services.CommandLineArgsParser;

/// <summary>
/// Cleans raw command-line tokens so that option tokens equal the option names.
/// </summary>
public interface IArgsPreparer
{
    IEnumerable<string> CleanArgs(IEnumerable<string> rawArgs);
}
