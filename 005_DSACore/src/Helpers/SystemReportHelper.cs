/*
 * Each public converter hands its string to the one generic FromString, so every attribute enum is
 * parsed by the same rule; the component mapping is a plain switch in which several component
 * types share one report category.
 */
using System;
using DSADownloadCenter;

namespace DSACore.Helpers
{
    /// <summary>
    /// Turns the attribute values of SystemGather.xml into their enums (by name, any case; a
    /// missing or unknown value gives the enum's first member) and download-center component
    /// types into report categories.
    /// </summary>
    public static class SystemReportHelper
    {
        /// <summary>
        /// A null or empty value makes Enum.TryParse fail, so the result is default(T), the member
        /// whose value is zero.
        /// </summary>
        public static SystemReportCategory CategoryFromString(string value) => FromString<SystemReportCategory>(value);

        public static SystemGatherNodeType SystemGatherNodeTypeFromString(string value) => FromString<SystemGatherNodeType>(value);

        public static SystemGatherNodeWmiFilterType SystemGatherNodeWmiFilterTypeFromString(string value) => FromString<SystemGatherNodeWmiFilterType>(value);

        /// <summary>
        /// WmiSearchController.SearchClass uses this value: only Contains searches by substring,
        /// and any other member, the fallback included, means an exact match in any case.
        /// </summary>
        public static SystemGatherNodeFilterMatch SystemGatherNodeFilterMatchFromString(string value) => FromString<SystemGatherNodeFilterMatch>(value);

        public static SystemGatherQueryType SystemGatherQueryTypeFromString(string value) => FromString<SystemGatherQueryType>(value);

        public static WmiDriverProperty WmiDriverPropertyFromString(string value) => FromString<WmiDriverProperty>(value);

        public static SystemGatherQueryValueConversionType SystemGatherQueryValueConversionTypeFromString(string value) => FromString<SystemGatherQueryValueConversionType>(value);

        /// <summary>
        /// The report category a component is listed under; BIOS and firmware belong to the
        /// computer, programs and other downloads to Other.
        /// </summary>
        public static SystemReportCategory CategoryFromComponentType(ManifestTypes.ComponentType componentType)
        {
            switch (componentType)
            {
                case ManifestTypes.ComponentType.Audio:
                    return SystemReportCategory.Audio;
                case ManifestTypes.ComponentType.Bios:
                case ManifestTypes.ComponentType.Firmware:
                    return SystemReportCategory.Computer;
                case ManifestTypes.ComponentType.Chipset:
                case ManifestTypes.ComponentType.ME:
                    return SystemReportCategory.Chipset;
                case ManifestTypes.ComponentType.Graphics:
                    return SystemReportCategory.Graphics;
                case ManifestTypes.ComponentType.Bluetooth:
                case ManifestTypes.ComponentType.Infrared:
                case ManifestTypes.ComponentType.LAN:
                case ManifestTypes.ComponentType.USB:
                case ManifestTypes.ComponentType.Wireless:
                    return SystemReportCategory.NetworkingAndIo;
                case ManifestTypes.ComponentType.RAID:
                    return SystemReportCategory.Storage;
                // Every component type without a case of its own ends here, so a ComponentType
                // value not named above is reported under Other.
                default:
                    return SystemReportCategory.Other;
            }
        }

        private static T FromString<T>(string value) where T : struct
        {
            // Enum.TryParse also accepts numbers, so IsDefined is needed as well. For example,
            // "audio" parses to the member named Audio and is defined, but "99" parses to the
            // value 99, which IsDefined rejects when no member has it, and the result falls back
            // to default(T).
            return Enum.TryParse(value, true, out T result) && Enum.IsDefined(typeof(T), result) ? result : default(T);
        }
    }
}
