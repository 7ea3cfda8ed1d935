/*
 * Returns the source string with the given string removed from it.
 */
namespace Installer.Core.Services.GeneralHelpers.TextHelpers.TextRemover;

public interface ITextRemover
{
    string RemoveStringFromString(string sourceStr, string removeStr);
}
