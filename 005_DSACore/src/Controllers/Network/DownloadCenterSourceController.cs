/*
 * Fetches download-center data as XML and turns it into three results: records keyed by record id,
 * manifests keyed by record id, or a product id for a model name. Each public method awaits one of
 * three stored delegates to get the XML and then passes it to a static parser. The default
 * constructor binds all three delegates to downloaders. The other constructors replace either the
 * records and manifests sources or the product source with given documents, so parsing can run
 * without the network. Record queries can filter by operating system id, product id, both or
 * neither. The host comes from the source environment in the given settings.
 */
using DSADownloadCenter;
using DSAUtility;
using DSACore.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using static DSACore.DsaApp;

namespace DSACore.Controllers.Network
{
    public class DownloadCenterSourceController : IDownloadCenterRecordSource, IProductLookupSource
    {
        /// <summary>
        /// Its arguments are OS id, product id, language and settings; a null id leaves that filter
        /// out of the request path.
        /// </summary>
        private readonly Func<int?, int?, string, ISettings, Task<XmlDocument>> _getDownloadCenterRecordsXmlDocument;
        private readonly Func<Task<XmlDocument>> _getManifestsXmlDocument;
        private readonly Func<string, ISettings, Task<XmlDocument>> _getProductXmlDocument;

        public DownloadCenterSourceController()
        {
            _getDownloadCenterRecordsXmlDocument = GetDownloadCenterRecordsXmlDocument;
            _getManifestsXmlDocument = GetManifestsXmlDocument;
            _getProductXmlDocument = GetProductXmlDocument;
        }
        /// <summary>
        /// The records delegate ignores all its arguments and returns the given document, but the
        /// language is still stamped on each parsed record; product lookup still downloads.
        /// </summary>
        public DownloadCenterSourceController(XmlDocument downloadCenterRecordsXml, XmlDocument manifestXml)
        {
            _getDownloadCenterRecordsXmlDocument = async (os, product, language, settings) =>
            {
                // Task.Delay(0) completes at once; the await only gives the lambda an async body.
                await Task.Delay(0);
                return downloadCenterRecordsXml;
            };
            
            _getManifestsXmlDocument = async () =>
            {
                await Task.Delay(0);
                return manifestXml;
            };
            
            _getProductXmlDocument = GetProductXmlDocument;
        }

        /// <summary>
        /// Only product lookup uses the given document; records and manifests still download.
        /// </summary>
        public DownloadCenterSourceController(XmlDocument productXml)
        {
            _getDownloadCenterRecordsXmlDocument = GetDownloadCenterRecordsXmlDocument;
            _getManifestsXmlDocument = GetManifestsXmlDocument;
            _getProductXmlDocument = async (model, settings) =>
            {
                await Task.Delay(0);
                return productXml;
            };
        }

        public async Task<Dictionary<int, DownloadCenterRecord>> GetDownloadCenterRecords(int osId, int productId, string language, ISettings settings)
        {
            // The same osId also reaches the parser, which keeps only files for that OS.
            return ParseDownloadRecordsXmlDocument(await _getDownloadCenterRecordsXmlDocument(osId, productId, language, settings), language, osId);
        }

        public async Task<Dictionary<int, DownloadCenterRecord>> GetDownloadCenterRecords(int osId, string language, ISettings settings)
        {
            return ParseDownloadRecordsXmlDocument(await _getDownloadCenterRecordsXmlDocument(osId, null, language, settings), language, osId);
        }
        
        public async Task<Dictionary<int, DownloadCenterRecord>> GetDownloadCenterRecords(string language, ISettings settings)
        {
            // Without an OS id, the parser keeps every file that lists at least one OS.
            return ParseDownloadRecordsXmlDocument(await _getDownloadCenterRecordsXmlDocument(null, null, language, settings), language, null);
        }
      
        public async Task<Dictionary<int, Manifest>> GetManifests()
        {
            // The result is null when the document is empty, as ParseManifestsXmlDocument shows.
            return ParseManifestsXmlDocument(await _getManifestsXmlDocument());
        }

        public async Task<int> GetProductId(string model, ISettings settings)
        {
            var xml = await _getProductXmlDocument(model, settings);

            if (xml == null)
            {
                throw new DocumentLoadException();
            }

            var product = ParseProductXmlDocument(xml);

            // A document that parses to no product, or to one without a product id, is reported as
            // an out-of-range model.
            if (product?.ProductId == null)
            {
                throw new ArgumentOutOfRangeException(nameof(model));
            }

            return product.ProductId.Value;
        }

        private static async Task<XmlDocument> GetDownloadCenterRecordsXmlDocument(int? osId, int? productId, string language, ISettings settings)
        {
            string path;
            // There are four cases: osId 5 with no product id gives "/v1/GetDownloads/?osid=5",
            // and with productId 7 as well it gives "/v1/GetDownloads/?osid=5&productid=7".
            if (!productId.HasValue && !osId.HasValue)
            {
                path = "/v1/GetDownloads/";
            }
            else if(!productId.HasValue)
            {
                path = $"/v1/GetDownloads/?osid={osId.Value}";
            }
            else if(!osId.HasValue)
            {
                path = $"/v1/GetDownloads/?productid={productId.Value}";
            }
            else
            {
                path = $"/v1/GetDownloads/?osid={osId.Value}&productid={productId.Value}";
            }
    
            // A null settings object throws NullReferenceException here; its source environment
            // picks the host.
            var uri = ConstructDownloadCenterUri(DownloadCenterHelper.GetEnvironmentFromSourceEnvironment(settings.GetSourceEnvironment()), language, path);
            
            return await DsaUtility.Download.DownloadXml(uri);
        }

        private static async Task<XmlDocument> GetManifestsXmlDocument()
        {
            var uri = new Uri(DownloadCenterHelper.GetAllManifestsUrl(), UriKind.Absolute);
            return await DsaUtility.Download.DownloadXml(uri);
        }

        private static async Task<XmlDocument> GetProductXmlDocument(string model, ISettings settings)
        {
            var path = "/v1/GetProductsByAlias?alias=" + model;
            // Product lookup always asks with "en", which ConstructDownloadCenterUri leaves out of
            // the path.
            var uri = ConstructDownloadCenterUri(DownloadCenterHelper.GetEnvironmentFromSourceEnvironment(settings.GetSourceEnvironment()), "en", path);
            
            return await DsaUtility.Download.DownloadXml(uri);
        }

        private static Dictionary<int, DownloadCenterRecord> ParseDownloadRecordsXmlDocument(XmlDocument xmlDownloadRecords, string language, int? osId)
        {
            var recordList = new Dictionary<int, DownloadCenterRecord>();
            var dcRecordController = new DSADownloadCenter.DownloadCenterRecordController();

            // A null document, or a root with no children, gives null rather than an empty
            // dictionary, so callers must check for null.
            if (xmlDownloadRecords?.DocumentElement?.FirstChild == null)
            {
                recordList = null;
            }
            else
            {
                var nodes = xmlDownloadRecords.DocumentElement.ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    var recordErrorMessages = new List<string>();
                    var record = dcRecordController.ReadDownloadCenterRecordFromXml(node, recordErrorMessages);

                    // A node from which the reader builds no record is skipped.
                    if (record != null)
                    {
                        // Only keep files (drivers for an OS) that are in the list of what the system actually needs
                        if (osId != null)
                        {
                            // With osId 42, a file that lists OSes 41 and 42 is kept, and a file
                            // that lists only 41 is dropped.
                            record.Files = record.Files.FindAll(x => x.OSes.Any(os => (int)os == osId));
                        }
                        else
                        {
                            record.Files = record.Files.FindAll(x => x.OSes.Any());
                        }

                        // Records left with no files are dropped, and Dictionary.Add throws
                        // ArgumentException when two kept records share a RecordId.
                        if (record.Files.Count > 0)
                        {
                            record.Language = language;
                            recordList.Add(record.RecordId, record);
                        }
                    }
                }
            }

            return recordList;
        }

        private static Dictionary<int, Manifest> ParseManifestsXmlDocument(XmlDocument xmlManifests)
        {
            var recordFeedController = new ManifestController();
            var manifests = new Dictionary<int, Manifest>();

            // This follows the same null rule as ParseDownloadRecordsXmlDocument.
            if (xmlManifests?.DocumentElement?.FirstChild == null)
            {
                manifests = null;
            }
            else
            {
                var nodes = xmlManifests.DocumentElement.ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    var nodeErrorMessages = new List<string>();
                    var manifest = recordFeedController.ReadManifestFromXml(node, nodeErrorMessages);

                    // Manifests without a record id are skipped, and for a repeated id the first
                    // one read is kept.
                    if (manifest?.RecordId != null)
                    {
                        var id = manifest.RecordId.Value;
                        if (!manifests.ContainsKey(id))
                        {
                            manifests.Add(id, manifest);
                        }
                    }
                }
            }

            return manifests;
        }

        private static DownloadCenterProduct ParseProductXmlDocument(XmlDocument xmlProduct)
        {
            var errorMessages = new List<string>();
            var productController = new DownloadCenterProductController();
            return productController.ReadDownloadCenterProductFromXml(xmlProduct.DocumentElement, errorMessages);
        }

        private static Uri ConstructDownloadCenterUri(DownloadCenterTypes.Environment environment, string language, string path)
        {
            // Host
            string host;
            // Dev and Pilot have their own hosts, and any other environment value uses the main
            // host.
            switch (environment)
            {
                case DownloadCenterTypes.Environment.Dev:
                    host = "https://downloadcenter-dev.example";
                    break;

                case DownloadCenterTypes.Environment.Pilot:
                    host = "https://downloadcenter-tst.example";
                    break;

                default:
                    host = "https://downloadcenter.example";
                    break;
            }

            // Language
            var lang = language == null || language == "en" ? "" : $"/{language}";

            // Formatted Uri
            return new Uri($"{host}{lang}/idsa/api{path}", UriKind.Absolute);
        }
    }
}
