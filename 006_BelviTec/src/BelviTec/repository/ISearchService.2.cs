/*
 * Driver search contract: automatic detection, or manual search fed by cascading product line,
 * product name and OS lookups.
 */
using System;
using System.Collections.Generic;
using BelviTec.ViewModels;
using DSACore.Models;
using Intel.DSADownloadCenter;
using OperatingSystem = BelviTec.repository.OperatingSystem;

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
