/*
 * Per-thread culture switching: analyzer work runs in the invariant culture so that numbers and
 * dates handed to SQLite and written to reports do not depend on the user's regional settings.
 * SwitchToLocalCulture puts back the culture the process started with.
 */
using System.Globalization;
using System.Threading;

namespace Intel.SUR.Common
{
    public static class CultureOps
    {
        private static readonly CultureInfo _localCulture = CultureInfo.CurrentCulture;
        private static readonly CultureInfo _localUICulture = CultureInfo.CurrentUICulture;

        public static void SwitchToInvariantCulture()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        public static void SwitchToLocalCulture()
        {
            Thread.CurrentThread.CurrentCulture = _localCulture;
            Thread.CurrentThread.CurrentUICulture = _localUICulture;
        }
    }
}
