namespace DSADownloadCenter
{
    /// <summary>
    /// Enums of the manifests. Manifest XML names the values (any case) or gives their numbers.
    /// </summary>
    public static class ManifestTypes
    {
        public enum ComponentType
        {
            Unknown = 0,
            Audio = 1,
            Bios = 2,
            Bluetooth = 3,
            Chipset = 4,
            Graphics = 5,
            Infrared = 6,
            LAN = 7,
            ME = 8,
            RAID = 9,
            USB = 10,
            Wireless = 11,
            OtherDrivers = 12,
            OtherDownloads = 13,
            Firmware = 14,
            Software = 15,
            UniquePackage = 16
        }

        /// <summary>
        /// How the installed version of a component is found, from VersionDetectionQuery.
        /// </summary>
        public enum DetectionType
        {
            Unknown,
            Registry,
            FileVersion,
            Service,
            RegistryValue,
            QueryVersion,
            OtherFile
        }

        public enum RebootType
        {
            None,
            Deferred,
            Immediate,
            Asynchronous
        }
    }
}
