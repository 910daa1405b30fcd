/*
 * Contract for finding drivers, either automatically or from a manual choice of motherboard and
 * OS. The list methods feed a cascading choice: product lines first, then the product names for a
 * line id, then the operating systems for a product name id.
 */
using System.Collections.Generic;
using DSADataAccess.Manager;
using DSACore.Models;

namespace BelviTec.repository
{
    public interface ISearchService
    {
        SearchResult AutomaticSearch();
        SearchResult ManualSearch(int motherboardId, int osId, string osName, string productLine, string productName);
        IEnumerable<ProductLine> GetProductLineList();
        IEnumerable<ProductName> GetProductNameList(int productLineId);
        IEnumerable<OperatingSystem> GetOperatingSystemList(int productNameId);
    }
}
