using System.Globalization;
using System.Threading;

namespace Intel.DCA.Common
{
    /// <summary>
    /// Switches the calling thread to the invariant culture and back, so that a task formats numbers
    /// and dates the same way on every machine.
    /// </summary>
    public static class CultureOpts
    {
        [System.ThreadStatic]
        private static CultureInfo localCulture;

        [System.ThreadStatic]
        private static CultureInfo localUICulture;

        public static void SwitchToInvariantCulture()
        {
            localCulture = Thread.CurrentThread.CurrentCulture;
            localUICulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        public static void SwitchToLocalCulture()
        {
            if (localCulture != null)
            {
                Thread.CurrentThread.CurrentCulture = localCulture;
                Thread.CurrentThread.CurrentUICulture = localUICulture;
            }
        }
    }
}
