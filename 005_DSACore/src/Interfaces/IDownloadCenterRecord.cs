using System.Collections.Generic;
using System.Threading.Tasks;
using DSADownloadCenter;

namespace DSACore.Interfaces
{
    /// <summary>
    /// Catalogue records with their manifests, selected by kind, OS and language; the product id
    /// narrows them to one Intel system.
    /// </summary>
    public interface IDownloadCenterRecord
    {
        Task<List<DownloadCenterRecord>> GetDrivers(int osId, string language, ISettings settings);
        Task<List<DownloadCenterRecord>> GetDrivers(int osId, int productId, string language, ISettings settings);
        Task<List<DownloadCenterRecord>> GetPrograms(int osId, string language, ISettings settings);
        Task<List<DownloadCenterRecord>> GetOptaneRst(int osId, string language, ISettings settings);
        Task<DownloadCenterRecord> GetBios(int osId, int productId, string language, ISettings settings);
    }
}
