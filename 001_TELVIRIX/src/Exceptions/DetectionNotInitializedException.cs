using System;

namespace TELVIRIX.Exceptions;

/// <summary>
///     Exception thrown when detection is not initialized
/// </summary>
public class DetectionNotInitializedException(string message) : Exception(message);
