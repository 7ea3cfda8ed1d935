/*
 * IsAny: true when a sequence is not null and holds at least one item.
 */
using System.Collections.Generic;
using System.Linq;

namespace Intel.SUR.Common
{
    public static class EnumerableExtensions
    {
        public static bool IsAny<T>(this IEnumerable<T> data)
        {
            return data != null && data.Any();
        }
    }
}
