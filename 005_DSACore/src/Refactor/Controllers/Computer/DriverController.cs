/*
 * Fills device models with their installed drivers, either from a Drivers.xml data file in dev
 * setups or by enumerating each device's interop driver list on a background task. GetDrivers and
 * GetDriversOld check their input and ask Settings for a data source directory. Without one, they
 * call the detection delegates, which the constructor points at the private hardware-detection
 * methods and which the setters can replace. GetDriversOld also copies device IDs onto each driver
 * and returns a de-duplicated list. IsDriverOemCustomized inspects an INF file's text, and
 * LogDrivers writes a driver list to an XML log file.
 */
using DSACore.Interop;
using DSAUtility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace DSACore.Refactor.Controllers.Computer
{
	public class DriverController : LoggingBaseClass, Interfaces.IDrivers
	{
		/// <summary>
		/// Detection steps used when no data file is read; the constructor sets them to the private
		/// detection methods, and the two setters can replace them.
		/// </summary>
		Func<List<Models.Device>, Task> _getDrivers;
		Func<List<Models.Device>, Task<List<Models.Driver>>> _getDriversOld;

	#region -- Instance Methods --
		public void SetGetDrivers(Func<List<Models.Device>, Task> getDrivers)
		{
			this._getDrivers = getDrivers;
		}

		public void SetGetDriversOld(Func<List<Models.Device>, Task<List<Models.Driver>>> getDrivers)
		{
			this._getDriversOld = getDrivers;
		}

		public async Task GetDrivers(List<Models.Device> devices)
		{
			// A null list throws ArgumentNullException and an empty list throws
			// ArgumentOutOfRangeException, before any settings or detection work.
			if (devices == null)
				throw new System.ArgumentNullException();
			if (devices.Count == 0)
				throw new ArgumentOutOfRangeException();

			string driversFolder = Settings.GetDataSourceDirectory();
			// In dev builds with a data source folder, drivers are filled from Drivers.xml;
			// if that fails, normal detection runs instead.
			if (driversFolder != null)
			{
				try
				{
					var dff = new DriversFromFile(driversFolder, "Drivers.xml");
					await dff.GetDrivers(devices);
					// Returning here skips hardware detection entirely once the file-based fill
					// completes.
					return;
				}
				catch
				{
				}
			}
			await _getDrivers(devices);
		}

		/// <summary>
		/// Unlike GetDrivers, this returns a flat driver list; any failure while creating or
		/// reading from the data file falls back to the detection delegate.
		/// </summary>
		public async Task<List<Models.Driver>> GetDriversOld(List<Models.Device> devices)
		{
			if (devices == null)
				throw new System.ArgumentNullException();
			if (devices.Count == 0)
				throw new ArgumentOutOfRangeException();

			List<Models.Driver> result;

			string driversFolder = Settings.GetDataSourceDirectory();
			if (driversFolder != null)
			{
				try
				{
					var dff = new DriversFromFile(driversFolder, "Drivers.xml");
					result = await dff.GetDriversOld(devices);
				}
				catch
				{
					result = await _getDriversOld(devices);
				}
			}
			else
				result = await _getDriversOld(devices);

			return result;
		}

		public bool IsDriverOemCustomized(Models.Driver driver)
		{
			// The driver is dereferenced before the try block, so a null driver throws here rather
			// than being logged and returning false.
			TraceMethodStart("driver: " + driver.Description + " (" + driver.InfFile + ")", "IsDriverOemCustomized");
			bool result = false;

			try
			{
				using (StreamReader sr = new StreamReader(driver.InfFile))
				{
					string contents = sr.ReadToEnd();
					// Multiline makes ^ and $ match per line, so each match is one whole INF line
					// holding a VEN_x&DEV_y hardware ID; because . also matches a carriage return,
					// values are trimmed before logging.
					var hardwareIdRegex = new Regex(@"^.*VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+.*$", RegexOptions.Multiline);
					var matches = hardwareIdRegex.Matches(contents);
					DsaUtility.Logging.TraceInformation(String.Format("Found {0} lines with hardware ids in {1} for {2}", matches.Count, driver.InfFile, driver.Description), GetType());

					// The driver counts as customized only if there is at least one ID line and
					// every ID line contains &SUBSYS, ignoring case; two ID lines with only one
					// carrying &SUBSYS give false, and no ID lines give false.
					if (matches.Count > 0)
					{
						result = true;

						// The loop continues after a miss so every matching line gets logged.
						for (int i = 0; i < matches.Count; i++)
						{
							DsaUtility.Logging.TraceInformation("Device ID match: " + matches[i].Value.TrimEnd(), GetType());
							if (matches[i].Value.IndexOf("&SUBSYS", StringComparison.OrdinalIgnoreCase) == -1)
							{
								DsaUtility.Logging.TraceInformation("Didn't find '&SUBSYS'. Driver " + driver.Description + " is not OEM customized", GetType());
								result = false;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A missing or unreadable INF file is logged and leaves the result false.
				DsaUtility.Logging.TraceError(ex, GetType());
			}
			TraceMethodEnd(string.Format("{0}", result), "IsDriverOemCustomized");

			return result;
		}
	#endregion -- Instance Methods --


	#region -- Private Methods --
		Task GetDrivers_DriverDetectionAsync(List<Models.Device> devices)
		{
			// Runs the blocking detection on a thread-pool task so the awaiting caller isn't held
			// on it.
			return Task.Factory.StartNew(() =>
			{
				GetDrivers_HardwareDetection(devices);
			});
		}
		void GetDrivers_HardwareDetection(List<Models.Device> devices)
		{
			// Each device runs in its own parallel iteration and writes only to its own Drivers
			// list; InteropDevice must be non-null on entry.
			Parallel.ForEach(devices, device =>
			{
				foreach (var intDrv in device.InteropDevice.EnumerateDrivers())
				{
					// Copies the interop driver fields into a model driver, rebuilding a
					// System.Version from the interop version's four parts.
					var drv = new Models.Driver
					{
						Description = intDrv.Description,
						InfFile = intDrv.InfFile,
						Manufacturer = intDrv.Manufacturer,
						ReleaseDate = intDrv.ReleaseDate,
						Version = new Version(intDrv.Version.Major, intDrv.Version.Minor, intDrv.Version.Build, intDrv.Version.Revision)
					};
					device.Drivers.Add(drv);
				}

				// Clears the interop handle once its drivers are copied, so a device passes
				// through detection only once.
				device.InteropDevice = null;
			});
		}


		Task<List<Models.Driver>> GetDriversOld_DriverDetectionAsync(List<Models.Device> devices)
		{
			return Task.Factory.StartNew<List<Models.Driver>>(() =>
			{
				return GetDriversOld_HardwareDetection(devices);
			});
		}
		List<Models.Driver> GetDriversOld_HardwareDetection(List<Models.Device> devices)
		{
			Parallel.ForEach(devices, device =>
			{
				foreach (var intDrv in device.InteropDevice.EnumerateDrivers())
				{
					var drv = new Models.Driver
					{
						Description = intDrv.Description,
						InfFile = intDrv.InfFile,
						Manufacturer = intDrv.Manufacturer,
						ReleaseDate = intDrv.ReleaseDate,
						Version = new Version(intDrv.Version.Major, intDrv.Version.Minor,
							intDrv.Version.Build, intDrv.Version.Revision)
					};
					// Each driver gets the owning device's hardware and compatible IDs, so the
					// same driver found on two devices starts out with different ID lists.
					foreach (string hardwareId in device.HardwareIds)
						drv.HardwareIds.Add(hardwareId);
					foreach (string compatibleId in device.CompatibleIds)
						drv.CompatibleIds.Add(compatibleId);

					drv.VersionAsString = drv.Version.ToString();

					device.Drivers.Add(drv);
				}

				device.InteropDevice = null;
			});

			// De-duplication runs after the parallel step, in device list order. Drivers equal on
			// Version, Description, InfFile, ReleaseDate and Manufacturer collapse to the first
			// one seen, which keeps that device's IDs. Each check scans finalDrivers, so cost
			// grows with the square of the driver count.
			var finalDrivers = new List<Models.Driver>();
			foreach (var device in devices)
			{
				foreach (var driver in device.Drivers)
				{
					if (!finalDrivers.Exists(dr => dr.Version == driver.Version
						&& dr.Description == driver.Description
						&& dr.InfFile == driver.InfFile
						&& dr.ReleaseDate == driver.ReleaseDate
						&& dr.Manufacturer == driver.Manufacturer))
					{
						finalDrivers.Add(driver);
					}

				}
			}
			return finalDrivers;
		}
	#endregion -- Private Methods --

		/// <summary>
		/// Builds a Drivers root with one Driver element per driver, each holding the OEM flag, the
		/// text fields and a HardwareIds list, then saves it under the log file name Drivers.xml;
		/// compatible IDs are not written.
		/// </summary>
		public static void LogDrivers(IEnumerable<Models.Driver> drivers)
		{
			DSADownloadCenter.XmlController xmlController = new DSADownloadCenter.XmlController();
			XmlDocument xmlDoc = new XmlDocument();

			XmlNode declarationNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
			xmlDoc.AppendChild(declarationNode);
			XmlNode rootNode = xmlDoc.CreateElement("Drivers");

			foreach (Models.Driver driver in drivers)
			{
				XmlElement driverNode = xmlDoc.CreateElement("Driver");

				driverNode.AppendChild(xmlController.BoolValueAsXmlNode(xmlDoc, "IsOemCustomized", driver.IsOemCustomizedNoDetect));
				driverNode.AppendChild(xmlController.StringValueAsXmlNode(xmlDoc, "InfFile", driver.InfFile, false));
				driverNode.AppendChild(xmlController.StringValueAsXmlNode(xmlDoc, "Description", driver.Description, false));
				// A null ReleaseDate passes null through; otherwise the invariant short date
				// pattern gives a month/day/year form that does not depend on the machine culture.
				driverNode.AppendChild(xmlController.StringValueAsXmlNode(xmlDoc, "ReleaseDate", driver.ReleaseDate?.ToString("d", CultureInfo.InvariantCulture), false));
				driverNode.AppendChild(xmlController.StringValueAsXmlNode(xmlDoc, "Version", driver.Version.ToString(), false));
				driverNode.AppendChild(xmlController.StringValueAsXmlNode(xmlDoc, "Manufacturer", driver.Manufacturer, false));

				var hardwareIdsNode = xmlDoc.CreateElement("HardwareIds");
				foreach (string hardwareId in driver.HardwareIds)
				{
					hardwareIdsNode.AppendChild(xmlController.StringValueAsXmlNode(xmlDoc, "HardwareId", hardwareId, false));
				}
				driverNode.AppendChild(hardwareIdsNode);

				rootNode.AppendChild(driverNode);
			}
			// The root is attached only after all children are built; the declaration was appended
			// first so it precedes the root.
			xmlDoc.AppendChild(rootNode);

			DsaUtility.Logging.SaveLogFile(xmlDoc, "Drivers.xml");
		}

		/// <summary>
		/// Defaults to in-process hardware detection and a new SettingsController; both can be
		/// replaced after construction.
		/// </summary>
		public DriverController()
		{
			this._getDrivers = GetDrivers_DriverDetectionAsync;
			this._getDriversOld = GetDriversOld_DriverDetectionAsync;
			this.Settings = new SettingsController();
		}

		/// <summary>
		/// Write-only from outside; both driver-fetch methods read it to find the data source
		/// directory.
		/// </summary>
		public Interfaces.ISettings Settings { private get; set; }
	}
}
