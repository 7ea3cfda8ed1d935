/*
 * Gives a list of text positions around a regular-expression Match.
 */
using System.Text.RegularExpressions;
namespace Installer.Core.Services.GeneralHelpers.TextHelpers.TextPositionMatcher;

public interface ITextPositionMatcher
{
    IList<int> GetTextPositionsAroundMatch(Match match);
}
