/*
 * Loads the device inventory from an XML file whose root element holds one child per device. Each
 * device has an id, a class GUID, a name, a list of hardware ids and a list of drivers. The file
 * is read and parsed again on every call, and nothing is cached between GetDevices and GetDevice.
 * Parsing is all-or-nothing: the first missing or unreadable required element throws, so callers
 * get either the full list or an exception.
 */
namespace DSACore.Controllers.Computer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml;
    using DSACore.Interfaces;
    using DSACore.Models;
    using DSADownloadCenter;

    public class DevicesFromFile : IDevices
    {
        private readonly string _filename;

        /// <summary>
        /// The path is only combined here and is not checked; a missing file surfaces only when
        /// devices are read.
        /// </summary>
        public DevicesFromFile(string directory, string filename = "Devices.xml")
        {
            _filename = Path.Combine(directory, filename);
        }

        public Task<List<Device>> GetDevices()
        {
            // Runs the synchronous parse on the thread pool, so a missing file or bad data shows
            // up as a faulted task when it is awaited, not at this call.
            return Task.Run(() => { return GetDevicesFromFile(); });
        }

        public Device GetDevice(string deviceId)
        {
            // Matches the id ignoring case, so "abc" finds a device stored as "ABC". It returns
            // null when no device matches, and a null deviceId matches nothing.
            return GetDevicesFromFile().FirstOrDefault(device => device.DeviceId.Equals(deviceId, StringComparison.InvariantCultureIgnoreCase));
        }

        private List<Device> GetDevicesFromFile()
        {
            if (!File.Exists(_filename))
            {
                throw new FileNotFoundException();
            }

            var xmlString = File.ReadAllText(_filename);
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlString);

            if (xmlDoc.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            var xmlController = new XmlController();
            var devicesFromFile = new List<Device>();

            // Each child of the root element is read as one device. Indexer lookups such as
            // deviceNode["DeviceId"] return the first child element with that name, or null when
            // it is absent.
            foreach (XmlNode deviceNode in xmlDoc.DocumentElement.ChildNodes)
            {
                // read the device data
                var currentDevice = new Device();

                if (xmlController.ReadStringValue(deviceNode["DeviceId"], out var deviceIdString))
                    currentDevice.DeviceId = deviceIdString;
                else
                    throw new Exception("Bad data in DeviceId");

                if (deviceNode["ClassGuid"] != null)
                    currentDevice.ClassGuid = deviceNode["ClassGuid"].InnerText.Trim();
                else
                    throw new Exception("Bad data in ClassGuid");

                if (deviceNode["Name"] != null)
                    currentDevice.Name = deviceNode["Name"].InnerText.Trim();
                else
                    throw new Exception("Bad data in Name");

                var hardwareIdsNode = deviceNode["HardwareIds"];
                if (hardwareIdsNode == null)
                    throw new Exception("Bad data in HardwareIds");

                foreach (XmlNode hardwareIdNode in hardwareIdsNode.ChildNodes)
                {
                    if (xmlController.ReadStringValue(hardwareIdNode, out var hardwareIdString))
                        currentDevice.HardwareIds.Add(hardwareIdString);
                    else
                        throw new Exception("Bad data in HardwareId");
                }
                // Called only after every hardware id has been added, so it works on the complete
                // list.
                currentDevice.GetPartialHardwareIds();

                var driversNode = deviceNode["Drivers"];
                if (driversNode == null)
                    throw new Exception("Bad data in Drivers");
                foreach (XmlNode driverNode in driversNode.ChildNodes)
                {
                    // read the driver data
                    var currentDriver = new Driver();

                    if (xmlController.ReadStringValue(driverNode["Description"], out var descriptionString))
                        currentDriver.Description = descriptionString;
                    else
                        throw new Exception("Bad data in Description");

                    // The element must be present, but a value that DateTime.TryParse rejects is
                    // ignored and leaves ReleaseDate unset instead of failing the file.
                    if (xmlController.ReadStringValue(driverNode["ReleaseDate"], out var releaseDateString))
                    {
                        if (DateTime.TryParse(releaseDateString, out var releaseDate))
                            currentDriver.ReleaseDate = releaseDate;
                    }
                    else
                        throw new Exception("Bad data in ReleaseDate");

                    if (xmlController.ReadStringValue(driverNode["InfFile"], out var infFileString))
                        currentDriver.InfFile = infFileString;
                    else
                        throw new Exception("Bad data in InfFile");

                    // ReadBoolValue yields a nullable bool. A null value marks the driver as
                    // CantCheckOemCustomized and leaves IsOemCustomized untouched, while true or
                    // false is stored directly.
                    if (xmlController.ReadBoolValue(driverNode["IsOemCustomized"], out var oemCustomizedBool))
                    {
                        if (!oemCustomizedBool.HasValue)
                            currentDriver.CantCheckOemCustomized = true;
                        else
                            currentDriver.IsOemCustomized = oemCustomizedBool.Value;
                    }
                    else
                        throw new Exception("Bad data in IsOemCustomized");

                    if (xmlController.ReadStringValue(driverNode["Version"], out var versionString))
                        currentDriver.Version = Version.Parse(versionString);
                    else
                        throw new Exception("Bad data in Version");

                    if (xmlController.ReadStringValue(driverNode["Manufacturer"], out var manufacturerString))
                        currentDriver.Manufacturer = manufacturerString;
                    else
                        throw new Exception("Bad data in Manufacturer");

                    currentDevice.Drivers.Add(currentDriver);
                }

                // A device is added only after all of its drivers have parsed, so a bad driver
                // never leaves a half-built device in the list.
                devicesFromFile.Add(currentDevice);
            }

            return devicesFromFile;
        }
    }
}
