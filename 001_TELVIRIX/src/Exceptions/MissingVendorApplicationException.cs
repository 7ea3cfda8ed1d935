/*
 * Exception for a missing vendor application; its standard constructors are internal, so only this
 * assembly can create it.
 */
namespace TELVIRIX.Exceptions;

internal class MissingVendorApplicationException : Exception
{
    internal MissingVendorApplicationException() { }
    internal MissingVendorApplicationException(string message) : base(message) { }
    internal MissingVendorApplicationException(string message, Exception innerException) : base(message, innerException) { }
}
