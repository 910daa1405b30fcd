// Stand-in for a driver installer of the download center (an outside program, a Windows installer, not run here).
// The service helper's install starts it (under Mono a .NET program runs whatever its name, e.g. gfx.exe) with the
// manifest's command parameters; it records its start, one line a start, in DriverInstaller.log beside itself:
// its process id and its arguments, and exits with 0. Given /install=<path> (environment variables expanded), as a
// program's setup is, it lays itself there as that program. Given /deviceid=<device id> and /version=<version>, as a
// driver's installer is, it gives the device that driver as WMI then reports it: the Win32_PnPSignedDriver instance of
// that DeviceID, with that DriverVersion, in the instances file of the WMI stand-in (stubs/WMI) that WMI_INSTANCES names.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DriverInstaller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DriverInstaller.log");
            File.AppendAllText(log, Process.GetCurrentProcess().Id + " " + string.Join(" ", args) + Environment.NewLine);
            string deviceId = null, version = null;
            foreach (var arg in args)
            {
                if (arg.StartsWith("/install="))
                {
                    File.Copy(typeof(Program).Assembly.Location, Environment.ExpandEnvironmentVariables(arg.Substring(9)), true);
                }
                else if (arg.StartsWith("/deviceid="))
                {
                    deviceId = arg.Substring(10);
                }
                else if (arg.StartsWith("/version="))
                {
                    version = arg.Substring(9);
                }
            }
            var instancesFile = Environment.GetEnvironmentVariable("WMI_INSTANCES");
            if (deviceId != null && version != null && !string.IsNullOrEmpty(instancesFile))
            {
                var instances = XDocument.Load(instancesFile);
                var driver = instances.Root.Elements("Instance").FirstOrDefault(instance => (string)instance.Attribute("Class") == "Win32_PnPSignedDriver"
                    && string.Equals((string)instance.Element("DeviceID"), deviceId, StringComparison.OrdinalIgnoreCase));
                if (driver == null)
                {
                    driver = new XElement("Instance", new XAttribute("Class", "Win32_PnPSignedDriver"), new XElement("DeviceID", deviceId));
                    instances.Root.Add(driver);
                }
                driver.SetElementValue("DriverVersion", version);
                instances.Save(instancesFile);
            }
            return 0;
        }
    }
}
