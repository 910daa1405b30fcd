using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DSAUtility;

namespace DSACore.Models
{
    public class Device
    {
        /// <summary>
        /// If the device is present, its DeviceId is the same as used by PNP.
        /// If the device isn't present, this is null.  This can be useful when
        /// looking at manufacturer strings or other PNP Device properties.
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// The getter-only lists are created in the constructor, so they are never null. Callers
        /// add to them rather than replace them.
        /// </summary>
        public List<string> HardwareIds { get; }
        public List<string> CompatibleIds { get; }
        public string ClassGuid { get; set; }

        /// <summary>
        /// Gets or sets the device 'friendly name'.  Set by driver controller.
        /// </summary>
        public string Name { get; set; }
        public List<Driver> Drivers { get; }

        /// <summary>
        /// ClassGuid without {} + lowercased for PNP.  Null Input = Null Out
        /// </summary>
        public string DcaClassGuid
        {
            get
            {
                if (ClassGuid == null)
                {
                    return null;
                }

                string lowercasedClassGuidString = ClassGuid;
                // Braces are stripped only when both are present, so a lone brace is kept.
                if (lowercasedClassGuidString.StartsWith("{") && lowercasedClassGuidString.EndsWith("}"))
                {
                    lowercasedClassGuidString = lowercasedClassGuidString.Substring(1);
                    lowercasedClassGuidString = lowercasedClassGuidString.Substring(0, lowercasedClassGuidString.Length - 1);
                }

                // Lowercased with the invariant culture so the result does not depend on the
                // user's locale. For example, "{4D36E968-...}" becomes "4d36e968-...".
                lowercasedClassGuidString = lowercasedClassGuidString.ToLowerInvariant();

                return lowercasedClassGuidString;
            }
        }

        internal Interop.Device InteropDevice { get; set; }

        /// <summary>
        /// The hardware ids and their shorter forms (Common.IncludedDevicePatterns, e.g.
        /// VEN_8086&amp;DEV_3E92 of PCI\VEN_8086&amp;DEV_3E92&amp;SUBSYS_..), which manifests match against.
        /// Filled by GetPartialHardwareIds.
        /// </summary>
        public IEnumerable<string> HardwareIdsForComparison => _hardwareIdsForComparison;

        private List<string> _hardwareIdsForComparison = new List<string>();

        public Device()
        {
            HardwareIds = new List<string>();
            CompatibleIds = new List<string>();
            Drivers = new List<Driver>();
        }

        internal Device(Interop.Device interopDevice) : this()
        {
            InteropDevice = interopDevice;
            HardwareIds.AddRange(interopDevice.HardwareIds);
            CompatibleIds.AddRange(interopDevice.CompatibleIds);
            GetPartialHardwareIds();
        }

        /// <summary>
        /// Runs after HardwareIds are filled.
        /// </summary>
        public void GetPartialHardwareIds()
        {
            var ids = new List<string>(HardwareIds);
            foreach (var pattern in Common.IncludedDevicePatterns)
            {
                ids.AddRange(HardwareIds.Select(hardwareId => Regex.Match(hardwareId, pattern)).Where(match => match.Success).Select(match => match.Value));
            }

            _hardwareIdsForComparison = ids.Distinct(System.StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
