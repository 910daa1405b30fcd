using System;
using DSAUtility;
using Microsoft.Win32;

namespace DSACore.Models
{
    /// <summary>
    /// The running Windows as the download center's OS list describes it. Version is
    /// "major.minor" from the registry's CurrentVersion key (CurrentMajorVersionNumber and
    /// CurrentMinorVersionNumber, which Windows 10 reports as 10.0, else CurrentVersion), or from
    /// Environment.OSVersion when the key has neither.
    /// </summary>
    public class DetectedOperatingSystem
    {
        private const string CURRENT_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public string Version { get; }
        public bool Is64Bit { get; }
        public bool IsWindowsServer { get; set; }

        public DetectedOperatingSystem()
        {
            Is64Bit = Environment.Is64BitOperatingSystem;
            using (var key = RegistryController.GetInstance().GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, CURRENT_VERSION_KEY))
            {
                var major = RegistryController.GetInstance().GetIntValue(key, "CurrentMajorVersionNumber");
                var minor = RegistryController.GetInstance().GetIntValue(key, "CurrentMinorVersionNumber");
                Version = major != null && minor != null
                    ? $"{major}.{minor}"
                    : key?.GetValue("CurrentVersion") as string ?? $"{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}";
            }
        }
    }
}
