using System;

namespace TELVIRIX.Exceptions;

/// <summary>
///     Exception for internal exceptions
/// </summary>
public class TELVIRIXException : Exception
{
    public TELVIRIXException()
    {
    }

    public TELVIRIXException(string message) : base(message)
    {
    }
}
