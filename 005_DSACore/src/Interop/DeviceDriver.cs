/*
 * Reads one device's installed driver from the class registry key its driver key names, and
 * normalizes the values. The INF name becomes a path under the Windows INF folder, the date is
 * parsed in invariant culture, and the version always has four parts.
 */
using System;
using System.Globalization;
using System.IO;
using DSAUtility;
using Microsoft.Win32;

namespace DSACore.Interop
{
    /// <summary>
    /// An installed driver as Windows keeps it under
    /// HKLM\SYSTEM\CurrentControlSet\Control\Class\&lt;driver key&gt; (DriverDesc, ProviderName,
    /// DriverDate "M-d-yyyy", DriverVersion, InfPath); an unreadable date or version reads as the
    /// earliest.
    /// </summary>
    public class DeviceDriver
    {
        private const string CLASS_KEY = @"SYSTEM\CurrentControlSet\Control\Class\";

        public string Description { get; private set; }
        public string InfFile { get; private set; }
        public string Manufacturer { get; private set; }
        public DateTime? ReleaseDate { get; private set; }
        public Version Version { get; private set; }

        internal static DeviceDriver ReadInstalledDriver(string driverKey)
        {
            // A device without a driver key has no installed driver to read.
            if (string.IsNullOrWhiteSpace(driverKey))
            {
                return null;
            }

            using (var key = RegistryController.GetInstance().GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, CLASS_KEY + driverKey))
            {
                // A driver key that names no existing class key also means no driver.
                if (key == null)
                {
                    return null;
                }

                var infPath = key.GetValue("InfPath") as string;
                // TryParse leaves version null for a missing or malformed value; absent build or
                // revision parts read -1, so the Math.Max below turns "10.0" into 10.0.0.0.
                Version.TryParse(key.GetValue("DriverVersion") as string, out var version);
                // Without windir the INF path stays relative, e.g. INF\oem12.inf; a date such as
                // "6-21-2006" parses the same under any system locale.
                return new DeviceDriver
                {
                    Description = key.GetValue("DriverDesc") as string,
                    Manufacturer = key.GetValue("ProviderName") as string,
                    InfFile = infPath == null ? null : Path.Combine(Environment.GetEnvironmentVariable("windir") ?? "", "INF", infPath),
                    ReleaseDate = DateTime.TryParseExact(key.GetValue("DriverDate") as string, "M-d-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue,
                    Version = version == null ? new Version(0, 0, 0, 0) : new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0))
                };
            }
        }
    }
}
