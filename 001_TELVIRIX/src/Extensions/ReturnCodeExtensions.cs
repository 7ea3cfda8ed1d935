using TELVIRIX.Common;

namespace TELVIRIX.Extensions;

/// <summary>
///     The <see cref="IntPtrExtensions"/> checks for code that holds a <see cref="ReturnCode"/> rather than an IntPtr;
///     each decides on the code's number exactly as the IntPtr check does.
/// </summary>
internal static class ReturnCodeExtensions
{
    internal static bool IsError(this ReturnCode value) => ((nint)value).IsError();

    internal static bool IsOk(this ReturnCode value) => ((nint)value).IsOk();

    internal static bool Is(this ReturnCode value, ReturnCode returnCode) => value == returnCode;
}
