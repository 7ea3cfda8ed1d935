namespace Installer.Core.Services.CommandLineArgsParser;

/// <summary>
/// Strips one leading "--", "-" or "/" from every token, so "--report", "-report" and "/report" all
/// become "report", the bare option name the checkers compare with. Other tokens are kept as they are.
/// </summary>
public class ArgsPreparer : IArgsPreparer
{
    public IEnumerable<string> CleanArgs(IEnumerable<string> rawArgs)
    {
        return (rawArgs ?? Enumerable.Empty<string>()).Select(arg =>
            arg.StartsWith("--", StringComparison.Ordinal) ? arg[2..]
            : arg.StartsWith('-') || arg.StartsWith('/') ? arg[1..]
            : arg);
    }
}
