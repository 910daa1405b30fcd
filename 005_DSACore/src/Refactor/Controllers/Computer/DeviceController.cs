/*
 * Supplies the machine's device list and matches devices against driver or custom ID lists.
 * GetDevices reads a Devices.xml file from the configured data-source directory when one is set,
 * and falls back to the _getDevices delegate when there is no directory or reading throws. By
 * default that delegate runs hardware detection on a background task. Detection enumerates devices
 * through DevicesSource, logs enumeration errors as warnings, and keeps only devices with a
 * hardware or compatible ID that matches one of the static patterns. It then fills DeviceId,
 * ClassGuid and Name from the interop device and writes the list to a Devices.xml log in a
 * separate task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using DSACore.Interfaces;
using DSACore.Models;
using DSADownloadCenter;
using DSAUtility;
using Task = System.Threading.Tasks.Task;

namespace DSACore.Controllers.Computer
{
	public class DeviceController : IDevices
	{
		// Default device provider
		Func<Task<List<Device>>> _getDevices;
		/// <summary>
		/// Replaces the provider that GetDevices falls back to; until this is called, the
		/// constructor's hardware-detection method is used.
		/// </summary>
		public void SetGetDevices(Func<Task<List<Device>>> getDevices)
		{
			_getDevices = getDevices;
		}

		/// <summary>
		/// Both dependencies are created by the constructor and can only be swapped through these
		/// setters, because their getters are private.
		/// </summary>
		public ISettings Settings { private get; set; }
		public IDevicesSource DevicesSource { private get; set; }

		// Devices provider wire up. Allow DI for device providers.
		public async Task<List<Device>> GetDevices()
        {
            List<Device> devices;
            // Any exception thrown while building or reading the file source is swallowed, and the
            // call falls back to the provider delegate, so a bad file never surfaces as an error.
            string dataSourceDirectory = Settings.GetDataSourceDirectory();
            if (dataSourceDirectory != null)
            {
                try
                {
                    var devicesFile = new DevicesFromFile(dataSourceDirectory, "Devices.xml");
                    devices = await devicesFile.GetDevices();
                }
                catch
                {
                    devices = await _getDevices();
                }
            }
            else
            {
                devices = await _getDevices();
            }

            return devices;
        }

		/// <summary>
		/// Returns true as soon as any driver ID equals any of the device's hardware IDs, ignoring
		/// case. Compatible IDs are not consulted here, unlike in MatchCustomIds, and an empty list
		/// on either side yields false.
		/// </summary>
		public bool MatchDeviceHardwareIdsWithDriverHardwareIds(Device deviceToMatch, List<string> driverHardwareIds)
		{
			if (deviceToMatch == null)
				throw new ArgumentNullException();
			if (driverHardwareIds == null)
				throw new ArgumentNullException();

			// We have to make sure that we only say that a driver id matches a device if it is relevant.
			// So we first need to get the PNP device ID (like PCI/VEN_148C&DEV_7646&SUBSYS_FF921043&REV_00)
			// matched against all of the driver Hardware IDs (like PCI/VEN_148C&DEV_7646&SUBSYS_FF921043&REV_00)
            foreach (var driverId in driverHardwareIds)
			{
				foreach (var deviceId in deviceToMatch.HardwareIds)
				{
					// Strings like Intel7265_NGW_WiFi
					if (driverId.Equals(deviceId, StringComparison.InvariantCultureIgnoreCase))
						return true;
				}
			}
			return false;
		}

		public bool MatchCustomIds(Device deviceToMatch, List<string> customHardwareIds)
		{
			// Custom ids should be used when the PNPDeviceIDs like ACPI\BCM1101\2&DABA3FF&2
			// could match a dozen different device IDs because it's not a specific device.
			if (deviceToMatch == null)
				throw new ArgumentNullException();
			if (customHardwareIds == null)
				throw new ArgumentNullException();

			// The copy lets compatible IDs be appended without adding them to the device's own
			// HardwareIds list.
			var allDeviceIds = new List<string>(deviceToMatch.HardwareIds); // Make a copy of the list
			allDeviceIds.AddRange(deviceToMatch.CompatibleIds);

			foreach (var customId in customHardwareIds)
			{
				foreach (var deviceId in allDeviceIds)
				{
					// Strings like Intel7265_NGW_WiFi
					if (deviceId.IndexOf(customId, StringComparison.InvariantCultureIgnoreCase) != -1)
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Defines patterns generated from PNPDeviceIDs.
		/// An example would be:
		/// VEN_148C&DEV_7646&SUBSYS_FF921043&REV_00
		/// VEN_148C&DEV_7646&SUBSYS_FF921043
		/// VEN_148C&DEV_7646
		/// VID_1B96&PID_0001
		/// </summary>
		static readonly List<string> _includedDevicePatterns = new List<string>
		{
			@"VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+&SUBSYS_[0-9a-zA-Z]+&REV_[0-9a-zA-Z]+",
			@"VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+&SUBSYS_[0-9a-zA-Z]+",
			@"VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+",
			@"VID_[0-9a-zA-Z]+&PID_[0-9a-zA-Z]+",
			@"NTN[0-9a-zA-Z]+",
		};

        /// <summary>
        /// Match a single device.
        /// </summary>
		public bool IncludeDevice(Device deviceToInclude, out List<string> matchesFound)
		{
			// Every pattern is run against every ID, and the patterns are unanchored and overlap.
			// So one ID such as VEN_148C&DEV_7646&SUBSYS_FF921043&REV_00 yields three matches: the
			// full string, the string without REV, and VEN_148C&DEV_7646. The list can also hold
			// duplicates across IDs.
			matchesFound = new List<string>();

			var allDeviceIds = new List<string>(deviceToInclude.HardwareIds); // Make a copy of the list
			allDeviceIds.AddRange(deviceToInclude.CompatibleIds);

			foreach (var pattern in _includedDevicePatterns)
			{
				foreach (var deviceId in allDeviceIds)
				{
					var match = Regex.Match(deviceId, pattern);
					if (!match.Success)
						continue;
					matchesFound.Add(match.ToString());
				}
			}

		    // Reversing the ascending length order puts the longest, most specific match first; in
		    // the example above, the 4-part match comes before the 3-part and then the 2-part
		    // match.
		    matchesFound = matchesFound.OrderBy(o => o.Length).Reverse().ToList();
			return (matchesFound.Count > 0);
		}

		/// <summary>
		/// Filter all devices.
		/// </summary>
		static bool IncludeDevice(Device deviceToInclude)
		{
			// Applies the same pattern test as the public overload, but stops at the first hit and
			// builds no match list; hardware detection uses it as the Where predicate.
			var allDeviceIds = new List<string>(deviceToInclude.HardwareIds); // Make a copy of the list
			allDeviceIds.AddRange(deviceToInclude.CompatibleIds);
			foreach (var pattern in _includedDevicePatterns)
			{
				foreach (var deviceId in allDeviceIds)
				{
					var match = Regex.Match(deviceId, pattern);
					if (match.Success)
						return true;
				}
			}
			return false;
		}
       
        /// <summary>
        /// Runs the synchronous detection on a task-pool task so that GetDevices can await it; the
        /// constructor installs this method as the default provider.
        /// </summary>
        Task<List<Device>> GetDevices_HardwareDetectionAsync()
        {
            return Task.Factory.StartNew(GetDevices_HardwareDetection);
        }

        private List<Device> GetDevices_HardwareDetection()
        {
            // Enumeration reports errors into this list instead of throwing, so the devices that
            // were enumerated are still returned, and each error is only traced.
            var enumerationErrors = new List<Exception>();
            var enumeratedDevices = DevicesSource.EnumerateDevices(enumerationErrors);
            foreach (var enumerationError in enumerationErrors)
            {
                DsaUtility.Logging.TraceWarning("Device enumeration error", enumerationError, typeof(DeviceController));
            }
            List<Device> filteredDevices = enumeratedDevices.Where(IncludeDevice).ToList();

            // Add additional identifiers here for each device based on our own innovative schemes.
            Parallel.ForEach(filteredDevices, device =>
            {
                // Each parallel iteration writes only its own device. A device without an
                // InteropDevice gets null DeviceId and ClassGuid, and FixSymbols receives null for
                // its name.
                device.DeviceId = device.InteropDevice?.DeviceId;
                device.ClassGuid = device.InteropDevice?.ClassGuidString;
                device.Name = Common.FixSymbols(device.InteropDevice?.Name);
            });

            // The log is written on a task that is not awaited, so returning the list does not
            // wait for file output. Parallel.ForEach has completed before this point, so the
            // logged fields are already filled.
            Task.Factory.StartNew(() =>
            {
                LogDevices(filteredDevices);
            });

            return filteredDevices;
        }

        /// <summary>
        /// Writes one Device element per device, holding DeviceId, ClassGuid, Name, a HardwareIds
        /// list and a CompatibleIds list, under a Devices root. It then saves the document through
        /// the logging utility as Devices.xml.
        /// </summary>
        public static void LogDevices(IEnumerable<Device> devices)
        {
            var xmlController = new XmlController();

            // Build a new xml document
            var newXmlDoc = new XmlDocument();
            XmlNode declaration = newXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            newXmlDoc.AppendChild(declaration);

            var root = newXmlDoc.CreateElement("Devices");

            foreach (var device in devices)
            {
                var deviceElement = newXmlDoc.CreateElement("Device");
                deviceElement.AppendChild(xmlController.StringValueAsXmlNode(newXmlDoc, "DeviceId", device.DeviceId, false));
                deviceElement.AppendChild(xmlController.StringValueAsXmlNode(newXmlDoc, "ClassGuid", device.ClassGuid, false));
                deviceElement.AppendChild(xmlController.StringValueAsXmlNode(newXmlDoc, "Name", device.Name, false));

                var hardwareIds = newXmlDoc.CreateElement("HardwareIds");
                foreach (var hardwareId in device.HardwareIds)
                {
                    hardwareIds.AppendChild(xmlController.StringValueAsXmlNode(newXmlDoc, "HardwareId", hardwareId, false));
                }
                deviceElement.AppendChild(hardwareIds);

                var compatibleIds = newXmlDoc.CreateElement("CompatibleIds");
                foreach (var compatibleId in device.CompatibleIds)
                {
                    compatibleIds.AppendChild(xmlController.StringValueAsXmlNode(newXmlDoc, "CompatibleId", compatibleId, false));
                }
                deviceElement.AppendChild(compatibleIds);

                root.AppendChild(deviceElement);
            }

            // The root is attached only after all device elements are built, after the XML
            // declaration node.
            newXmlDoc.AppendChild(root);
            DsaUtility.Logging.SaveLogFile(newXmlDoc, "Devices.xml");
        }

        /// <summary>
        /// Default wiring: hardware detection as the provider, plus concrete settings and
        /// device-source instances. Any of these can be replaced afterwards.
        /// </summary>
        public DeviceController()
        {
            _getDevices = GetDevices_HardwareDetectionAsync;
            Settings = new SettingsController();
            DevicesSource = new DevicesSource();
        }
	}
}
