/*
 * Declares int-keyed record dictionaries at three levels of narrowing (OS and product, OS only,
 * language only), plus an int-keyed manifest dictionary that takes no query arguments.
 */
using System.Collections.Generic;
using DSADownloadCenter;

namespace DSACore.Refactor.Interfaces
{
    public interface IAvailableSoftwareSource
    {
        Dictionary<int,DownloadCenterRecord> GetDownloadCenterRecords(int osId, int productId, string language, ISettings settings);
        Dictionary<int, DownloadCenterRecord> GetDownloadCenterRecords(int osId, string language, ISettings settings);
        Dictionary<int, DownloadCenterRecord> GetDownloadCenterRecords(string language, ISettings settings);
        Dictionary<int, Manifest> GetManifests();
    }

}
