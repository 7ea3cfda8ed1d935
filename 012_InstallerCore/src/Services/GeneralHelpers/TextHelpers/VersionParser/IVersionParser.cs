/*
 * Parses a version written as text into a System.Version.
 */
namespace Installer.Core.Services.GeneralHelpers.TextHelpers.VersionParser;

public interface IVersionParser
{
    Version ParseVersion(string stringVersion);
}
