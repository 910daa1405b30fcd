using System.Collections.Generic;



namespace DSACore.Refactor.Models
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

        public Device()
        {
            HardwareIds = new List<string>();
            CompatibleIds = new List<string>();
            Drivers = new List<Driver>();
        }
    }
}
