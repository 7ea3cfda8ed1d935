/*
 * Runs the application at the given path and returns a bool outcome.
 */
namespace Installer.Core.Services.AppRunner;

public interface IAppRunner
{
    bool Run(string path);
}
