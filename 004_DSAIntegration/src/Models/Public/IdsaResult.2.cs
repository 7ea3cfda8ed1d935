/*
 * Adds a Data payload and derives from IdsaResult, so either can be handled as the base.
 */
using DSAIntegration.Models.Enums;
using System.Collections.Concurrent;

namespace DSAIntegration.Models.Public;
public record IdsaResult<T>(
    T Data,
    IdsaResultCode ResultCode,
    ConcurrentBag<Exception> Exceptions
) : IdsaResult(ResultCode, Exceptions);
