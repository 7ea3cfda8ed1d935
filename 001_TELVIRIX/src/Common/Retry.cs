/*
 * Calls a function that returns an nint and repeats it after a fixed pause until its result passes
 * a check, making at most retryCount + 1 calls. OnExpectedValue repeats while the result equals
 * the given value, and UntilExpectedValue repeats until it does. The last result is returned
 * whether or not the check ever passed, and each pause blocks the calling thread.
 */
using System;
using System.Linq;

namespace TELVIRIX.Common
{
    internal static class Retry
    {
        public const int DefaultRetryCount = 2;
        public const int DefaultDelayInSeconds = 1;

        public static nint OnExpectedValue(Func<nint> function, nint expectedValue, int retryCount = DefaultRetryCount, int delayInSeconds = DefaultDelayInSeconds)
        {
            // NotContain counts any result other than expectedValue as success.
            return GenericRetry(function, NotContain, "Function has returned an expected value, retrying", retryCount, delayInSeconds, expectedValue);
        }
        
        /// <summary>
        /// The ReturnCode overload casts through nint so the same loop serves both.
        /// </summary>
        public static ReturnCode OnExpectedValue(Func<nint> function, ReturnCode expectedValue, int retryCount = DefaultRetryCount, int delayInSeconds = DefaultDelayInSeconds) =>
            (ReturnCode)OnExpectedValue(function, (nint)expectedValue, retryCount, delayInSeconds);

        public static nint UntilExpectedValue(Func<nint> function, nint expectedValue, int retryCount = DefaultRetryCount, int delayInSeconds = DefaultDelayInSeconds)
        {
            return GenericRetry(function, Contains, "Function has returned an unexpected value, retrying", retryCount, delayInSeconds, expectedValue);
        }

        /// <summary>
        /// With the defaults (2 retries, 1 s), a result that keeps failing the check leads to three
        /// calls with two one-second sleeps, and the third result is returned.
        /// </summary>
        private static nint GenericRetry(Func<nint> function, Func<nint[], nint, bool> retryCondition, string failMessage, int retryCount, int delayInSeconds, params nint[] expected)
        {
            var result = function.Invoke();
            if (retryCondition.Invoke(expected, result)) return result;
            
            Logger.Verbose(failMessage);
            for (var i = 1; i <= retryCount; i++)
            {
                Logger.Verbose($"Retrying in {delayInSeconds}s. ({i}/{retryCount})");
                // The delay is converted to milliseconds, so a delay of 0 retries immediately.
                System.Threading.Thread.Sleep(delayInSeconds * 1000);
                result = function.Invoke();
                if (retryCondition.Invoke(expected, result)) return result;
            }

            return result;
        }

        private static bool Contains(nint[] expected, nint result) => expected.Contains(result);
        private static bool NotContain(nint[] expected, nint result) => !expected.Contains(result);
    }
}
