using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Text.RegularExpressions;
using DSACore.Interfaces;
using DSACore.Models;
using DSAUtility;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// Retrieval strategies are delegates so either the list or single-device path can be swapped
    /// via the setters.
    /// </summary>
    public class DriverController : LoggingBaseClass, IDrivers
    {
        private Func<List<Device>, Task> _getDrivers;
        private Action<Device> _getDriversByDevice;

        public void SetGetDrivers(Func<List<Device>, Task> getDrivers)
        {
            _getDrivers = getDrivers;
        }

        public void SetGetDriversByDevice(Action<Device> getDrivers)
        {
            _getDriversByDevice = getDrivers;
        }

        public async Task GetDrivers(List<Device> devices)
        {
            if (devices == null)
            {
                throw new ArgumentNullException();
            }
            // An empty list is rejected rather than treated as a no-op.
            if (devices.Count == 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Get INF versions
            //
            await _getDrivers(devices);
        }

        public void GetDrivers(Device device)
        {
            if (device == null) throw new ArgumentNullException();
            _getDriversByDevice(device);
        }

        public bool IsDriverOemCustomized(Driver driver) {
            TraceMethodStart($"driver: {driver.Description} ({driver.InfFile})");

            /*
            Search in the INF file for the HardwareID. If the INF file has the vendor subsystem included it will say SUBSYS, for example:
                %dlock%=lock,PCI\VEN_15B7&DEV_5006&SUBSYS_15B78617&REV_00
            The driver is OEM if the all the device ID lines have '&SUBSYS'
            For example, an OEM driver may have:
                %dlock%=lock,PCI\VEN_15B7&DEV_5006&SUBSYS_15B78617&REV_00
                %dlock%=lock,PCI\VEN_15B7&DEV_5006&SUBSYS_0C818086&REV_00
                %dlock%=lock,PCI\VEN_15B7&DEV_5006&SUBSYS_12308086&REV_00
                %dlock%=lock,PCI\VEN_15B7&DEV_5006&SUBSYS_2280103C&REV_00
            where as an Intel driver will have a line for the device id only:
                %dlock%=lock,PCI\VEN_15B7&DEV_5006&REV_00
            */

            bool driverIsOemCustomized = false;

            try
            {
                using (StreamReader infFileStreamReader = new StreamReader(driver.InfFile))
                {
                    string infFileContents = infFileStreamReader.ReadToEnd();

                    // Multiline makes ^ and $ match per line, so each hardware id line of the INF
                    // is one match including its trailing text.
                    Regex regex = new Regex("^.*VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+.*$", RegexOptions.Multiline);
                    MatchCollection matches = regex.Matches(infFileContents);

                    DsaUtility.Logging.TraceInformation($"Found {matches.Count} lines with hardware ids in {driver.InfFile} for {driver.Description}", GetType());

                    // If there are lines with the ids
                    if (matches.Count > 0)
                    {
                        // Assume is OEM
                        driverIsOemCustomized = true;

                        // And look for any lines that does not have SUBSYS in the HW id
                        for (int i = 0; i < matches.Count; i++)
                        {
                            DsaUtility.Logging.TraceInformation("Device ID match: " + matches[i].Value.TrimEnd(), GetType());

                            // A single line without &SUBSYS clears the flag, and it never becomes
                            // true again; the loop continues only for logging.
                            if (matches[i].Value.IndexOf("&SUBSYS", StringComparison.OrdinalIgnoreCase) == -1)
                            {

                                DsaUtility.Logging.TraceInformation("Didn't find '&SUBSYS'. Driver " + driver.Description + " is not OEM customized", GetType());
                                driverIsOemCustomized = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable or missing INF is logged and reported as not customized.
                DsaUtility.Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd($"{driverIsOemCustomized}");

            return driverIsOemCustomized;

        }

        /// <summary>
        /// Get the most recently released driver while skipping any Microsoft drivers
        /// </summary>
        public Driver GetMostRecentDriver(Device device)
        {
            Driver driver = null;
            foreach (Driver d in device.Drivers)
            {
                // Exact, case-sensitive comparison, so other spellings of the manufacturer are not
                // skipped.
                if (d.Manufacturer == "Microsoft")
                {
                    continue; // Pass on Microsoft drivers
                }
                else if (driver == null)
                {
                    DsaUtility.Logging.TraceInformation($"Picked {d.Description} ({d.Manufacturer}, {d.ReleaseDate:d}, {d.Version}, {d.InfFile})", GetType());
                    driver = d;
                }
                else if (d.ReleaseDate > driver.ReleaseDate)
                {
                    DsaUtility.Logging.TraceInformation($"Newer driver picked {d.Description} ({d.Manufacturer}, {d.ReleaseDate:d}, {d.Version}, {d.InfFile})", GetType());
                    driver = d;
                }
            }
            return driver;
        }

        private static Task GetDrivers_DriverDetectionAsync(List<Device> devices)
        {
            return Task.Run(() =>
            {
                GetDrivers_HardwareDetection(devices);
            });
        }

        private static void GetDrivers_HardwareDetection(List<Device> devices)
        {
            // Devices are processed concurrently, so each call must touch only its own device; one
            // failing device surfaces as an AggregateException from the awaited task. Devices without
            // an interop handle (read from Devices.xml with their drivers, or already enumerated)
            // are left as they are.
            Parallel.ForEach(devices.Where(device => device.InteropDevice != null), GetDriversByDevice_HardwareDetection);
        }

        private static void GetDriversByDevice_HardwareDetection(Device device)
        {
            if(device.InteropDevice == null) 
            {
                throw new ArgumentNullException("InteropDevice");
            }

            foreach (DSACore.Interop.DeviceDriver d in device.InteropDevice.EnumerateDrivers())
            {
                Driver driver = new Driver
                {
                    Description = d.Description,
                    InfFile = d.InfFile,
                    Manufacturer = d.Manufacturer,
                    ReleaseDate = d.ReleaseDate.Value,
                    Version = new Version(d.Version.Major, d.Version.Minor, d.Version.Build, d.Version.Revision)
                };

                device.Drivers.Add(driver);
            }

            // The interop handle is dropped after one enumeration, so a second call for the same
            // device throws instead of adding duplicate drivers.
            device.InteropDevice = null;
        }

        public DriverController()
        {
            _getDrivers = GetDrivers_DriverDetectionAsync;
            _getDriversByDevice = GetDriversByDevice_HardwareDetection;
        }
    }
}
