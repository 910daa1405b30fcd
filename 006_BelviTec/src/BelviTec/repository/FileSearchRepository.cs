/*
 * Gets driver updates through DsaClient, either by auto-detecting the machine or for a motherboard
 * and OS picked by hand, and turns them into SearchResult and DriverResult records. The list
 * methods feed the manual picker in order: product lines, then motherboards of a line, then
 * operating systems of a board. Fetching the motherboards also caches them, and ManualSearch looks
 * up the chosen board in that cache, so the motherboard list must be fetched before a manual
 * search. Both searches store the product they ran for in CurrentlySelectedProduct and their
 * result in Results. Each call opens and disposes its own DsaClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSACore.Models;
using Intel.DSADownloadCenter;
using System.Globalization;

namespace BelviTec.repository
{
    /// <summary>
    /// Describes the product and OS that a search ran for. Both searches build one and keep it in
    /// CurrentlySelectedProduct as well as in the returned SearchResult.
    /// </summary>
    public class CurrentProduct
    {
        public ProductLine ProductLine { get; set; }
        public ProductName ProductName { get; set; }
        public OperatingSystem OperatingSystem { get; set; }
        public bool IsIntelMotherboard { get; set; }
    }

    public class ProductLine
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class ProductName
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class OperatingSystem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class SearchService : ISearchService
    {
        public CurrentProduct CurrentlySelectedProduct { get; set; }

        public SearchResult Results { get; set; }

        /// <summary>
        /// Holds the motherboards of the line last passed to GetProductNameList. ManualSearch
        /// searches it by id, and it stays null until GetProductNameList has run.
        /// </summary>
        private List<IntelMotherboard> _motherboardsForProduct;


        /// <summary>
        /// Detects hardware and pending updates in the language resolved from the service's
        /// language setting and the current UI culture. It then fetches the full OS table and maps
        /// each update to a DriverResult that is marked current, downloadable, enabled and checked.
        /// </summary>
        public SearchResult AutomaticSearch()
        {
            AutoDetectResult findResult;
            AvailableUpdate[] updates;
            Dictionary<int, DownloadCenterOperatingSystem> allPossibleOs;
            // Only the language lookup and detection are inside the try. A failure there is traced
            // and answered with an empty result instead of an exception, but the later OS-table
            // call is not guarded.
            try
            {

                using (var proxy = new DsaClient())
                {

                    var languageSetting = proxy.GetLanguageSetting();

                    var lang = proxy.GetSupportedLanguage(languageSetting, CultureInfo.CurrentUICulture.Name);

                    findResult = proxy.AutoDetectDrivers(lang);

                }
            }
            catch (Exception ex)
            {
                // A new client is opened just for tracing. It logs the message, then the inner
                // exception only when there is one, then the stack trace.
                using (var proxy = new DsaClient())
                {
                    proxy.TraceError("Error Loading one or more of the support DLL's. Exception Reported: " + ex.Message, false);
                    if (ex.InnerException != null)
                    {
                        proxy.TraceError("Inner Exception: " + ex.InnerException.Message, false);
                    }
                    proxy.TraceError("Stack Trace: " + ex.StackTrace, false);
                }
                // Drivers and the product parts are empty but not null, while OSList, Motherboard
                // and DownloadRecords stay null. CurrentlySelectedProduct and Results keep their
                // earlier values.
                return new SearchResult
                {
                    Drivers = new List<DriverResult>(),
                    CurrentProduct = new CurrentProduct
                    {
                        OperatingSystem = new OperatingSystem(),
                        ProductLine = new ProductLine(),
                        ProductName = new ProductName()
                    }

                };
            }

            updates = findResult.AvailableUpdates;
            // The product id here is the detected motherboard's id. IsIntelMotherboard comes from
            // detection, whereas ManualSearch always sets it to true.
            CurrentlySelectedProduct = new CurrentProduct
            {
                OperatingSystem = new OperatingSystem()
                {
                    Name = findResult.OperatingSystem.Name,
                    Id = findResult.OperatingSystem.Id
                },
                // Below is left null as Auto-detect will always have a supported OS and MB, and list will be hidden since it's not needed
                ProductLine = new ProductLine()
                {
                    Name = null
                },
                ProductName = new ProductName()
                {
                    Name = findResult.IntelMotherboard.DisplayName,
                    Id = findResult.IntelMotherboard.Id
                },
                IsIntelMotherboard = findResult.IntelMotherboard.IsIntel
            };

            using (var proxy = new DsaClient())
            {
                allPossibleOs = proxy.GetOsDetails();
            }

            // Results is replaced only on this success path. InstalledVersion falls back to
            // "UNKNOWN", Is4Id is false when the update has no Driver, and Type is the component
            // type name in upper case. SupportedOsId casts each OS value to int.
            Results = new SearchResult
            {
                Drivers = updates.Select(x => new DriverResult
                {
                    FileUrl = x.File.Url,
                    Description = x.DownloadCenterRecord.Details,
                    Title = x.DownloadCenterRecord.Name,
                    IsCurrent = true,
                    Is4Id = (x.Driver == null ? false : x.Driver.Is4Id),
                    InstalledVersion = x.DisplayInstalledVersion ?? "UNKNOWN",
                    LatestVersion = x.DisplayVersion,
                    FileName = x.File.Name,
                    Type = x.Component.Type.ToString().ToUpper(),
                    SupportedOsId = x.File.OSes.Select(os => (int)os).ToList(),
                    IsSelectedForDownload = x.IsSelectedForDownload,
                    IsDownloadable = true,
                    IsEnabled = true,
                    IsChecked = true,
                    ExpectedFileSize = x.File.Size,
                    ReleaseDate = (DateTime)x.DownloadCenterRecord.ReleaseDate,
                    Hash = x.File.Hash

                }).ToList(),
                CurrentProduct = CurrentlySelectedProduct,
                OSList = allPossibleOs,
                Motherboard = findResult.IntelMotherboard,
                DownloadRecords = updates.ToList()
            };

            return Results;
        }

        /// <summary>
        /// One client supplies both the updates for motherboardId and osId, in the resolved
        /// language, and the OS table. osName, productLine and productName are only copied into
        /// CurrentlySelectedProduct and are not checked against the service.
        /// </summary>
        public SearchResult ManualSearch(int motherboardId, int osId, string osName, string productLine, string productName)
        {
            List<AvailableUpdate> updates;
            Dictionary<int, DownloadCenterOperatingSystem> allPossibleOs;
            using (var proxy = new DsaClient())
            {
                var languageSetting = proxy.GetLanguageSetting();

                var lang = proxy.GetSupportedLanguage(languageSetting, CultureInfo.CurrentUICulture.Name);

                updates = proxy.GetIntelSystemUpdates(motherboardId, osId, lang).ToList();
                allPossibleOs = proxy.GetOsDetails();
            }

            CurrentlySelectedProduct = new CurrentProduct
            {
                OperatingSystem = new OperatingSystem
                {
                    Name = osName,
                    Id = osId
                },
                ProductLine = new ProductLine
                {
                    Name = productLine
                },
                ProductName = new ProductName
                {
                    Name = productName,
                    Id = motherboardId
                },
                IsIntelMotherboard = true
            };

            // Unlike AutomaticSearch, IsChecked and IsSelectedForDownload keep the bool default of
            // false for each driver. Motherboard is the cached board whose Id equals
            // motherboardId, or null if none matches.
            var output = new SearchResult
            {
                Drivers = updates.Select(x => new DriverResult
                {
                    FileUrl = x.File.Url,
                    Description = x.DownloadCenterRecord.Details,
                    Title = x.DownloadCenterRecord.Name,
                    IsCurrent = true,
                    Is4Id = (x.Driver == null ? false : x.Driver.Is4Id),
                    InstalledVersion = x.DisplayInstalledVersion ?? "UNKNOWN",
                    LatestVersion = x.DisplayVersion,
                    FileName = x.File.Name,
                    Type = x.Component.Type.ToString().ToUpper(),
                    SupportedOsId = x.File.OSes.Select(os => (int)os).ToList(),
                    IsDownloadable = true,
                    IsEnabled = true,
                    ExpectedFileSize = x.File.Size,
                    ReleaseDate = (DateTime)x.DownloadCenterRecord.ReleaseDate,
                    Hash = x.File.Hash

                }).ToList(),
                CurrentProduct = CurrentlySelectedProduct,
                OSList = allPossibleOs,
                Motherboard = _motherboardsForProduct.Find(mb => mb.Id == motherboardId),
                DownloadRecords = updates
            };

            Results = output;

            return output;
        }

        /// <summary>
        /// Copies each product line's id and name. ToList runs the projection before the client is
        /// disposed.
        /// </summary>
        public IEnumerable<ProductLine> GetProductLineList()
        {
            using (var proxy = new DsaClient())
            {
                var productLinesRaw = proxy.GetProductLines();

                return productLinesRaw.Select(fromProductLine => new ProductLine { Id = fromProductLine.Id, Name = fromProductLine.Name }).ToList();
            }
        }

        /// <summary>
        /// Replaces the motherboard cache on every call, so a later ManualSearch can only resolve
        /// boards from the most recently requested line.
        /// </summary>
        public IEnumerable<ProductName> GetProductNameList(int productLineId)
        {
            using (var proxy = new DsaClient())
            {
                _motherboardsForProduct = proxy.GetMotherboards(productLineId).ToList();
            }

            return _motherboardsForProduct.Select(motherboard => new ProductName { Id = motherboard.Id, Name = motherboard.Name }).ToList();
        }

        /// <summary>
        /// productNameId is a motherboard id, because GetProductNameList takes ProductName ids from
        /// the motherboards. The OS list is copied out before the client closes.
        /// </summary>
        public IEnumerable<OperatingSystem> GetOperatingSystemList(int productNameId)
        {
            List<DownloadCenterOperatingSystem> osForMotherboardRaw;

            using (var proxy = new DsaClient())
            {
                osForMotherboardRaw = proxy.GetOperatingSystemsForMotherboard(productNameId).ToList();
            }

            return osForMotherboardRaw.Select(os => new OperatingSystem { Id = os.Id, Name = os.Name }).ToList();
        }
    }

    /// <summary>
    /// Drivers and DownloadRecords come from the same updates in the same order, so index i in one
    /// matches index i in the other. OSList is the service's complete OS table keyed by id, not
    /// just the OSes for this product.
    /// </summary>
    public class SearchResult
    {
        public CurrentProduct CurrentProduct { get; set; }
        public List<DriverResult> Drivers { get; set; }
        public Dictionary<int, DownloadCenterOperatingSystem> OSList { get; set; }
        public IntelMotherboard Motherboard { get; set; }
        public List<AvailableUpdate> DownloadRecords { get; set; }
    }

    /// <summary>
    /// Neither search sets DriverId or FileList. ExpectedFileSize and Hash are taken from the
    /// update's file.
    /// </summary>
    public class DriverResult
    {
        public int DriverId { get; set; }
        public string FileUrl { get; set; }
        public string Title { get; set; }
        public string InstalledVersion { get; set; }
        public string LatestVersion { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public bool IsCurrent { get; set; }
        public bool Is4Id { get; set; }
        public bool IsSelectedForDownload { get; set; }
        public string FileName { get; set; }
        public List<BelviTec.ViewModels.AvailableFileInfoVM> FileList { get; set; }
        public List<int> SupportedOsId { get; set; }
        public bool IsDownloadable { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsChecked { get; set; }
        public long ExpectedFileSize { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string Hash { get; set; }
    }
}
