using TELVIRIX.Common;

namespace TELVIRIX.Extensions;

/// <summary>
///     Extensions for <see cref="nint">IntPtr</see>.
/// </summary>
public static class IntPtrExtensions
{
    /// <summary>
    ///     Determines if the value is an error.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>True if the value is an error.</returns>
    public static bool IsError(this nint value)
    {
        return (int)value < 0 || (int)value % 1000 > 100;
    }

    /// <summary>
    ///     Determines if the value is an unknown error.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>True if the value is less than 0.</returns>
    public static bool IsUnknownError(this nint value)
    {
        return (int)value < 0;
    }

    /// <summary>
    ///     Determines if the value is successful.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>True if the value is successful.</returns>
    public static bool IsOk(this nint value)
    {
        return (int)value >= 0 && (int)value % 1000 < 100;
    }

    /// <summary>
    ///     Determines if the value is the specified <see cref="ReturnCode">status</see>.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="returnCode">The <see cref="ReturnCode">status</see> to compare it to.</param>
    /// <returns>True if the value is equal to the specified status.</returns>
    public static bool Is(this nint value, ReturnCode returnCode)
    {
        return value == (int)returnCode;
    }

    /// <summary>
    ///     Determines if the value is not the specified <see cref="ReturnCode">status</see>.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="returnCode">The <see cref="ReturnCode">status</see> to compare it to.</param>
    /// <returns>True if the value is not equal to the specified status.</returns>
    public static bool IsNot(this nint value, ReturnCode returnCode)
    {
        return value != (int)returnCode;
    }
}
