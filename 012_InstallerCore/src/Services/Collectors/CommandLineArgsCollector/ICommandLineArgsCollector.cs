/*
 * Supplies the raw command-line tokens that ArgsParserService cleans and parses.
 */
namespace Installer.Core.Services.Collectors.CommandLineArgsCollector;

public interface ICommandLineArgsCollector
{
    ICollection<string> GetCommandLineArgs();
}
