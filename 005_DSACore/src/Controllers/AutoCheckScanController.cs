/*
 * Computes when the next automatic update scan is due, and gathers the last-scan time, pending
 * update count and user-initiated flag from DsaApp.Settings into one AutoDetectDetails. The static
 * constructor builds a single instance, which GetInstance shares. It keeps no state of its own, so
 * every call reads the settings again.
 */
namespace DSACore.Controllers
{
    using DSAUtility;
    using System;
    using WcfModels;

    public class AutoCheckScanController : LoggingBaseClass
    {
        private static readonly AutoCheckScanController _instance;

        static AutoCheckScanController()
        {
            _instance = new AutoCheckScanController();
        }

        private AutoCheckScanController()
        {
        }

        public static AutoCheckScanController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// A missing last scan, or one equal to DateTime.MinValue, counts from the current UTC
        /// time. Monthly uses AddMonths, which clamps to the end of the month: a last scan on 31
        /// January gives 28 or 29 February. Any other frequency returns DateTime.MinValue.
        /// </summary>
        public DateTime CalculateNextScanTime(AutoCheckScanFrequency frequency, DateTime? lastScan = null)
        {
            if (!lastScan.HasValue || lastScan.Value == DateTime.MinValue)
            {
                lastScan = DateTime.UtcNow;
            }

            switch (frequency)
            {
                case AutoCheckScanFrequency.Daily:
                    return lastScan.Value.AddDays(1);
                case AutoCheckScanFrequency.Weekly:
                    return lastScan.Value.AddDays(7);
                case AutoCheckScanFrequency.Monthly:
                    return lastScan.Value.AddMonths(1);
            }

            return DateTime.MinValue;
        }

        public AutoDetectDetails GetAutoDetectDetails()
        {
            return new AutoDetectDetails() { Ticks = GetLastCheckTicks(), AvailableUpdates = GetAvailableUpdatesCount(), UserInitiatedScan = GetUserInitiatedScan() };
        }

        public long GetLastCheckTicks()
        {
            return DsaApp.Settings.GetAutoCheckScanLastScan().Ticks;
        }

        public int GetAvailableUpdatesCount()
        {
            return DsaApp.Settings.GetNumberUpdatesAvailable();
        }

        public bool GetUserInitiatedScan()
        {
            return DsaApp.Settings.GetUserInitiatedScan();
        }
    }
}
