using System.Collections.Generic;
using System.Threading.Tasks;
using DSADownloadCenter;

namespace DSACore.Interfaces
{
    /// <summary>
    /// Returns catalogue records keyed by record id, narrowed by OS and product where given, and
    /// the manifests keyed by record id. Null when the source has none.
    /// </summary>
    public interface IDownloadCenterRecordSource
    {
        Task<Dictionary<int, DownloadCenterRecord>> GetDownloadCenterRecords(int osId, int productId, string language, ISettings settings);
        Task<Dictionary<int, DownloadCenterRecord>> GetDownloadCenterRecords(int osId, string language, ISettings settings);
        Task<Dictionary<int, DownloadCenterRecord>> GetDownloadCenterRecords(string language, ISettings settings);
        Task<Dictionary<int, Manifest>> GetManifests();
    }
}
