/*
 * Removes only the first ordinal occurrence of one string from another, e.g. "a-b-c" minus "-"
 * gives "ab-c"; either argument null yields null, and an absent substring returns the source
 * unchanged.
 */
using System;

namespace Installer.Core.Services.GeneralHelpers.TextHelpers.TextRemover
{
    public class TextRemover : ITextRemover
    {
        public string RemoveStringFromString(string sourceStr, string removeStr)
        {
            if (sourceStr == null || removeStr == null)
            {
                return null;
            }

            int index = sourceStr.IndexOf(removeStr, StringComparison.Ordinal);
            if (index < 0)
            {
                return sourceStr;
            }

            return sourceStr.Remove(index, removeStr.Length);
        }
    }
}
