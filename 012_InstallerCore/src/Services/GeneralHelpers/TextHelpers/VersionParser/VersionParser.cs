/*
 * Parses text such as "1.2.3" into a Version, returning null for null or unparsable input,
 * including a lone "1".
 */
using System;

namespace Installer.Core.Services.GeneralHelpers.TextHelpers.VersionParser
{
    public class VersionParser : IVersionParser
    {
        public Version ParseVersion(string stringVersion)
        {
            return stringVersion != null && Version.TryParse(stringVersion, out Version version) ? version : null;
        }
    }
}
