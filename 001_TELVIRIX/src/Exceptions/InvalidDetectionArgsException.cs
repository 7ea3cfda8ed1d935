/*
 * Exception type for invalid detection arguments, with the three standard Exception constructors.
 */
namespace TELVIRIX.Exceptions;

public class InvalidDetectionArgsException : Exception
{
    public InvalidDetectionArgsException() { }
    public InvalidDetectionArgsException(string message) : base(message) { }
    public InvalidDetectionArgsException(string message, Exception innerException) : base(message, innerException) { }
}
