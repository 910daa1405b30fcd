/*
 * Declares queries that return Download Center record lists for an OS and language, split into
 * drivers, programs, Optane/RST and BIOS. Some are narrowed by a product id, and each call takes
 * the settings explicitly.
 */
using System.Collections.Generic;
using DSADownloadCenter;

namespace DSACore.Refactor.Interfaces
{
    public interface IAvailableSoftware
    {
        List<DownloadCenterRecord> GetDrivers(int osId, string language, ISettings settings);
        List<DownloadCenterRecord> GetDrivers(int osId, int productId, string language,
            ISettings settings);
        List<DownloadCenterRecord> GetPrograms(int osId, string language, ISettings settings);
        List<DownloadCenterRecord> GetOptaneRst(int osId, string language, ISettings settings);
        List<DownloadCenterRecord> GetBios(int osId, int productId, string language, ISettings settings);
    }
}
