/*
 * Returns the process's command-line arguments without the first element, which
 * Environment.GetCommandLineArgs fills with the program name. Any failure is logged and returns an
 * empty list, so an empty list can also mean no arguments were given.
 */
using Installer.Core.Services.AppStartupDefiner;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Collectors.CommandLineArgsCollector;

public class CommandLineArgsCollector : ICommandLineArgsCollector
{
    private readonly IAppStartupTypeDefiner _appStartupTypeDefiner;

    public CommandLineArgsCollector(IAppStartupTypeDefiner appStartupTypeDefiner)
    {
        _appStartupTypeDefiner = appStartupTypeDefiner;
    }

    public ICollection<string> GetCommandLineArgs()
    {
        try
        {
            return Environment.GetCommandLineArgs().Skip(1).ToList();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while collecting command line parameters.");
        }

        return new List<string>();
    }
}
