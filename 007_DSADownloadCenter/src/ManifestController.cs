/*
 * Builds one Manifest and its components from a manifest element, reading each child through the
 * shared XmlController. XmlController gives null for a missing or empty child and adds a message
 * when a value fails to parse. Missing values fall back to defaults: false, RebootType.None, Id 0
 * and the Unknown members. Enum children may hold a name in any case or a number, because
 * Enum.Parse accepts both.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DSADownloadCenter
{
    /// <summary>
    /// Reads manifests, one element each:
    /// &lt;Manifest&gt;&lt;RecordId/&gt;&lt;OnlyForIntelSystems/&gt;&lt;Reboot/&gt;&lt;CommandParameters/&gt;&lt;ExcludedFiles&gt;&lt;File/&gt;&lt;/ExcludedFiles&gt;
    /// &lt;Components&gt;&lt;Component&gt;&lt;Id/&gt;&lt;Type/&gt;&lt;HardwareSignatures&gt;&lt;HardwareSignature/&gt;&lt;/HardwareSignatures&gt;
    /// &lt;CompatibleHardwareSignatures/&gt;&lt;VersionDetectionType/&gt;&lt;VersionDetectionQuery/&gt;&lt;VersionDetectionMask/&gt;
    /// &lt;VersionDisplayMask/&gt;&lt;Version/&gt;&lt;FileDate/&gt;&lt;OsOverrides&gt;&lt;OS/&gt;&lt;/OsOverrides&gt;&lt;/Component&gt;&lt;/Components&gt;&lt;/Manifest&gt;
    /// </summary>
    public class ManifestController
    {
        private readonly XmlController _xml = new XmlController();

        /// <summary>
        /// Null, with the reasons added to errors, when a value is bad.
        /// </summary>
        public Manifest ReadManifestFromXml(XmlNode node, List<string> errors)
        {
            // Anything that is not an element, null included, is rejected before any child is
            // read.
            if (!(node is XmlElement))
            {
                errors.Add($"No manifest in {node?.OuterXml}");
                return null;
            }

            // As in the record reader, only errors added after this count decide the result, so
            // one list can gather messages from many manifests.
            var errorCount = errors.Count;
            // RecordId has no fallback: it stays null when missing, no error is added for that,
            // and the manifest is still returned.
            var manifest = new Manifest
            {
                RecordId = _xml.ReadChildValue<int>(node, "RecordId", errors),
                OnlyForIntelSystems = _xml.ReadChildValue<bool>(node, "OnlyForIntelSystems", errors) ?? false,
                ExcludedFiles = _xml.ReadChildStrings(node, "ExcludedFiles"),
                Reboot = _xml.ReadChildValue<ManifestTypes.RebootType>(node, "Reboot", errors) ?? ManifestTypes.RebootType.None,
                CommandParameters = _xml.ReadChildString(node, "CommandParameters")
            };
            // Every child element of Components is a component, whatever its name. An OS id that
            // fails to parse is left out of OsOverrides but still adds an error.
            foreach (XmlNode componentNode in node.SelectNodes("Components/*"))
            {
                manifest.Components.Add(new ManifestComponent
                {
                    Id = _xml.ReadChildValue<int>(componentNode, "Id", errors) ?? 0,
                    Type = _xml.ReadChildValue<ManifestTypes.ComponentType>(componentNode, "Type", errors) ?? ManifestTypes.ComponentType.Unknown,
                    HardwareSignatures = _xml.ReadChildStrings(componentNode, "HardwareSignatures"),
                    CompatibleHardwareSignatures = _xml.ReadChildStrings(componentNode, "CompatibleHardwareSignatures"),
                    VersionDetectionType = _xml.ReadChildValue<ManifestTypes.DetectionType>(componentNode, "VersionDetectionType", errors) ?? ManifestTypes.DetectionType.Unknown,
                    VersionDetectionQuery = _xml.ReadChildString(componentNode, "VersionDetectionQuery"),
                    VersionDetectionMask = _xml.ReadChildString(componentNode, "VersionDetectionMask"),
                    VersionDisplayMask = _xml.ReadChildString(componentNode, "VersionDisplayMask"),
                    Version = _xml.ReadChildString(componentNode, "Version"),
                    FileDate = _xml.ReadChildValue<DateTime>(componentNode, "FileDate", errors),
                    OsOverrides = _xml.ReadChildValues<DownloadCenterTypes.OperatingSystem>(componentNode, "OsOverrides", errors)
                });
            }

            // One bad value anywhere drops the whole manifest; for example, Reboot "later" matches
            // no RebootType name.
            return errors.Count == errorCount ? manifest : null;
        }
    }
}
