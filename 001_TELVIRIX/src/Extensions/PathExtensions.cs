using System.Runtime.InteropServices;

namespace TELVIRIX.Extensions;

using System;

/// <summary>
/// Extensions for dealing with file/folder <see cref="System.String"/> paths
/// </summary>
public static class PathExtensions
{
    /// <summary>Determines whether a path is a valid <b>Unc path</b>.</summary>
    /// <param name="pszPath">The path to test.</param>
    /// <returns><c>true</c> if the path is a <b>Unc path</b>, <c>false</c> if not.</returns>
    [DllImport("shlwapi.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    internal static extern bool PathIsUNC(this string pszPath);
}
