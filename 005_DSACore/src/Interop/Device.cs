using System.Collections.Generic;

namespace DSACore.Interop
{
    /// <summary>
    /// A device as SetupAPI enumerated it. Its driver key (SPDRP_DRIVER, e.g.
    /// "{4d36e968-e325-11ce-bfc1-08002be10318}\0000") names the class key that holds its
    /// installed driver.
    /// </summary>
    public class Device
    {
        public string DeviceId { get; }
        public string ClassGuidString { get; }
        public string Name { get; }
        public IReadOnlyList<string> HardwareIds { get; }
        public IReadOnlyList<string> CompatibleIds { get; }

        private readonly string _driverKey;

        internal Device(string deviceId, string classGuidString, string name, IReadOnlyList<string> hardwareIds, IReadOnlyList<string> compatibleIds, string driverKey)
        {
            DeviceId = deviceId;
            ClassGuidString = classGuidString;
            Name = name;
            HardwareIds = hardwareIds;
            CompatibleIds = compatibleIds;
            _driverKey = driverKey;
        }

        /// <summary>
        /// The installed driver, if the device has one.
        /// </summary>
        public IEnumerable<DeviceDriver> EnumerateDrivers()
        {
            var driver = DeviceDriver.ReadInstalledDriver(_driverKey);
            if (driver != null)
            {
                yield return driver;
            }
        }
    }
}
