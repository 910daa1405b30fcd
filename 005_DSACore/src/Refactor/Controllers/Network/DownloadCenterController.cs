/*
 * Supplies raw download-center records and manifests, as dictionaries keyed by record id, for
 * AvailableSoftwareController to filter. Fetching and parsing are kept apart. Two delegates
 * produce XmlDocuments, either from the network through GetDownloadsCenterRecordsXmlDocument and
 * GetManifestsXmlDocument, or from documents fixed at construction. The private parse methods turn
 * those documents into DownloadCenterRecord and Manifest objects. Record parsing drops files not
 * tied to the requested OS and records left with no files, and stamps each kept record with the
 * request language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSADownloadCenter;
using DSAUtility;
using DSACore.Refactor.Interfaces;
using DSAManifest = DSADownloadCenter.Manifest;
using DSADownloadCenterRecord = DSADownloadCenter.DownloadCenterRecord;
using DSADownloadCenterTypes = DSADownloadCenter.DownloadCenterTypes;
using DownloadCenterRecord = DSADownloadCenter.DownloadCenterRecord;
using DCRecordController = DSADownloadCenter.DownloadCenterRecordController;
using DSADownloadCenter.Refactor;
using System.Xml;
using DSACore;

namespace DSACore.Refactor.Controllers.Network
{
    public class DownloadCenterController : IAvailableSoftwareSource
    {
        /// <summary>
        /// Receives osId, productId, language and settings; a null id means that id is not used
        /// when the network method builds its URL.
        /// </summary>
        private readonly Func<int?, int?, string, ISettings, XmlDocument> _getDownloadCenterRecordsXmlDocument;
        private readonly Func<XmlDocument> _getManifestsXmlDocument;
        private string UserAgent { get; } = "DSA";

        public DownloadCenterController()
        {
            _getDownloadCenterRecordsXmlDocument = GetDownloadsCenterRecordsXmlDocument;
            _getManifestsXmlDocument = GetManifestsXmlDocument;
        }

        /// <summary>
        /// Ignores the request arguments and always returns the documents given here, so parsing
        /// can run without network access. The osId file filter still applies during parsing.
        /// </summary>
        public DownloadCenterController(XmlDocument downloadCenterRecordsXml, XmlDocument manifestXml)
        {
            _getDownloadCenterRecordsXmlDocument = (os, product, language, settings) => downloadCenterRecordsXml;
            _getManifestsXmlDocument = () => manifestXml;
        }

        public Dictionary<int, DownloadCenterRecord> GetDownloadCenterRecords(int osId, int productId, string language, ISettings settings)
        {
            var downloadsXml = _getDownloadCenterRecordsXmlDocument(osId, productId, language, settings);
            return ParseDownloadRecordsXmlDocument(downloadsXml, language, osId);
        }

        public Dictionary<int, DownloadCenterRecord> GetDownloadCenterRecords(int osId, string language, ISettings settings)
        {
            var downloadsXml = _getDownloadCenterRecordsXmlDocument(osId, null, language, settings);
            return ParseDownloadRecordsXmlDocument(downloadsXml, language, osId);
        }

        /// <summary>
        /// With no osId, parsing keeps every file that lists at least one OS.
        /// </summary>
        public Dictionary<int, DownloadCenterRecord> GetDownloadCenterRecords(string language, ISettings settings)
        {
            var downloadsXml = _getDownloadCenterRecordsXmlDocument(null, null, language, settings);
            return ParseDownloadRecordsXmlDocument(downloadsXml, language, null);
        }

        public Dictionary<int, DSAManifest> GetManifests()
        {
            var manifestsXml = _getManifestsXmlDocument();
            return ParseManifestsXmlDocument(manifestsXml);
        }

        /// <summary>
        /// Chooses one of four URL templates by which ids are present. For example, osId 10 with
        /// productId null formats the by-OS template with 10. The environment is read from
        /// settings, so settings must not be null.
        /// </summary>
        public XmlDocument GetDownloadsCenterRecordsXmlDocument(int? osId, int? productId, string language, ISettings settings)
        {
            string v1ApiUrl;
            if (productId == null && osId == null)
            {
                v1ApiUrl = DSADownloadCenter.Resources.Settings.DownloadCenterGetDownloadsV1Api;
            }
            else if (productId == null)
            {
                v1ApiUrl = string.Format(DSADownloadCenter.Resources.Settings.DownloadCenterGetDownloadsByOsV1Api, osId);
            }
            else if (osId == null)
            {
                v1ApiUrl = string.Format(DSADownloadCenter.Resources.Settings.DownloadCenterGetDownloadsByProductV1Api, productId);
            }
            else
            {
                v1ApiUrl = string.Format(DSADownloadCenter.Resources.Settings.DownloadCenterGetDownloadsByOsAndProductV1Api, osId, productId);
            }
            Uri url = new DSADownloadCenter.DownloadCenterController().ConstructDownloadCenterUri(DownloadCenterHelper.GetInstance().GetEnvironmentFromSourceEnvironment(settings.GetSourceEnvironment()), language, v1ApiUrl);

            string networkResult;
            return DsaUtility.Web.GetXmlDocument(url, UserAgent, out networkResult);
        }

        public XmlDocument GetManifestsXmlDocument()
        {
            string networkResults;
            // Manifests come from one combined URL and are not narrowed by OS, product or
            // language.
            return DsaUtility.Web.GetXmlDocument(DsaApp.DownloadCenterHelper.GetAllManifestsUrl(), out networkResults);
        }

        /// <summary>
        /// Parses each child of the root element as one record and skips nodes for which the record
        /// controller returns null. Dictionary.Add throws ArgumentException if two kept records
        /// share a RecordId. A document with no root element gives an empty dictionary.
        /// </summary>
        private Dictionary<int, DownloadCenterRecord> ParseDownloadRecordsXmlDocument(XmlDocument xmlDownloadRecords, string language, int? osId)
        {
            Dictionary<int, DSADownloadCenterRecord> downloadCenterRecords = new Dictionary<int, DSADownloadCenterRecord>();
            DCRecordController recordController = new DCRecordController();

            if (xmlDownloadRecords.DocumentElement != null)
            {
                foreach (XmlNode node in xmlDownloadRecords.DocumentElement.ChildNodes)
                {
                    List<string> messages = new List<string>();

                    DSADownloadCenterRecord dlc = recordController.ReadDownloadCenterRecordFromXml(node, messages);
                    if (dlc != null)
                    {
                        if (osId != null)
                        {
                            // Narrows the files to those listing osId. A record offered only for
                            // other OSes is left with no files and is dropped below.
                            dlc.Files = dlc.Files.FindAll(x => x.OSes.Any(os => (int)os == osId));
                        }
                        else
                        {
                            dlc.Files = dlc.Files.FindAll(x => x.OSes.Any());
                        }

                        // Are there any supported downloads for this?
                        if (dlc.Files.Any())
                        {
                            dlc.Language = language;
                            downloadCenterRecords.Add(dlc.RecordId, dlc);
                        }
                    }
                }
            }

            return downloadCenterRecords;
        }

        /// <summary>
        /// Returns null when there is no document, no root, or an empty root;
        /// AvailableSoftwareController treats that as no manifests. Otherwise manifests without a
        /// RecordId are skipped, and for a repeated RecordId the first manifest is kept.
        /// </summary>
        private Dictionary<int, DSAManifest> ParseManifestsXmlDocument(XmlDocument xmlManifests)
        {
            ManifestController manifestController = new ManifestController();
            List<string> messages = new List<string>();

            if (xmlManifests?.DocumentElement?.FirstChild == null)
            {
                return null;
            }

            Dictionary<int,DSAManifest> parsedManifests = new Dictionary<int, DSAManifest>();
            foreach (XmlNode node in xmlManifests.DocumentElement?.ChildNodes)
            {
                DSAManifest manifest = manifestController.ReadDSAManifestFromXml(node, messages);

                if (manifest != null && manifest.RecordId.HasValue)
                {
                    int recordId = manifest.RecordId.Value;
                    if (parsedManifests.ContainsKey(recordId))
                    {
                        messages.Add($"Found duplicate manifest for record id {recordId} in combined manifests file. Skipping.");
                    }
                    else
                    {
                        parsedManifests.Add(recordId, manifest);
                    }
                }
                else
                {
                    messages.Add("Unable to parse manifest in combined manifests file");
                }
            }
            return parsedManifests;
        }
    }
}
