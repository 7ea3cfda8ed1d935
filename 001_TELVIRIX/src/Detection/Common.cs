using System;
using System.IO;

using TELVIRIX.Common;

namespace TELVIRIX.Detection;

internal static partial class Common
{
    /// <summary>
    ///     Determines whether the specified path contains invalid characters for a file system path.
    /// </summary>
    /// <param name="path">The path to check.</param>
    /// <returns>True if the path contains invalid characters; otherwise, false.</returns>
    internal static bool HasInvalidPathCharacters(this string path)
    {
        return !string.IsNullOrWhiteSpace(path) && (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0);
    }

    /// <summary>
    ///     Exits the game and returns the return code.
    /// </summary>
    /// <param name="code">The <see cref="ReturnCode">return code</see>.</param>
    /// <returns>The return code.</returns>
    internal static IntPtr Exit(ReturnCode code)
    {
        Logger.Info(Enum.IsDefined(typeof(ReturnCode), code) ? $"Exited with code {code} ({(int)code})" : $"Exited with code {(int)code}");
        return new IntPtr((int)code);
    }

    /// <summary>
    ///     Exits the game and returns the return code.
    /// </summary>
    /// <param name="code">The return code.</param>
    /// <returns>The return code.</returns>
    internal static IntPtr Exit(int code)
    {
        Logger.Info(Enum.IsDefined(typeof(ReturnCode), code) ? $"Exited with code {(ReturnCode)code} ({code})" : $"Exited with code {code}");
        return new IntPtr(code);
    }
}
