using System;
using System.Collections.Generic;
using DSACore.Controllers.Computer;
#pragma warning disable CS0618 // Type or member is obsolete for HardwareIds and CompatibleIds

namespace DSACore.Models
{
    /// <summary>
    /// IsOemCustomized is detected lazily and cached. Setting it directly skips detection.
    /// </summary>
    public class Driver
    {
        /// <summary>
        /// Gets or sets the description of the driver. Usually used to show to the user
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Release Date for the driver
        /// </summary>
        public DateTime ReleaseDate { get; set; }
        /// <summary>
        /// Gets or sets the InfFile producing this driver.
        /// </summary>
        public string InfFile { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this driver is customized by the OEM.
        /// </summary>
        public bool IsOemCustomized
        {
            get
            {
                // If we've already detected it, return it.
                if (_isOemCustomized != null)
                {
                    return _isOemCustomized.Value;
                }

                // A driver whose INF cannot be read (e.g. one listed in Devices.xml without the
                // flag) counts as a failure case.
                if (CantCheckOemCustomized)
                {
                    return false;
                }

                // Otherwise, detect it
                try
                {
                    // A failed detection is not cached, so every later read retries it.
                    DriverController controller = new DriverController();
                    _isOemCustomized = controller.IsDriverOemCustomized(this);
                    return _isOemCustomized.Value;
                }
                catch
                {
                    // Defaulting to false in failure cases because true suppresses options to install a driver and/or update the device
                    return false;
                }
            }
            set
            {
                _isOemCustomized = value;
            }
        }

        /// <summary>
        /// Set when the customisation cannot be detected; IsOemCustomized then reads false.
        /// </summary>
        public bool CantCheckOemCustomized { get; set; }

        /// <summary>
        /// Exposes the cached value without triggering detection. It is null when detection has not
        /// yet run or has failed.
        /// </summary>
        internal bool? IsOemCustomizedNoDetect => _isOemCustomized;


        /// <summary>
        /// Gets or sets driver version
        /// </summary>
        public Version Version { get; set; }
        /// <summary>
        /// Gets or sets driver manufacturer.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Version relative to the server
        /// </summary>
        [Obsolete]
        public string VersionAsString { get; set; }

        [Obsolete]
        public List<string> HardwareIds { get; }

        [Obsolete]
        public List<string> CompatibleIds { get; }

        private bool? _isOemCustomized;

        /// <summary>
        /// Creates the obsolete lists so they are never null for older callers.
        /// </summary>
        public Driver()
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            HardwareIds = new List<string>();
            CompatibleIds = new List<string>();
            #pragma warning restore CS0618 // type or member is obsolete
        }
    }
}
