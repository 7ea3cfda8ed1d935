/*
 * A result code paired with any exceptions gathered while producing it.
 */
using DSAIntegration.Models.Enums;
using System.Collections.Concurrent;
namespace DSAIntegration.Models.Public;
public record IdsaResult(
    IdsaResultCode ResultCode,
    ConcurrentBag<Exception> Exceptions
);
