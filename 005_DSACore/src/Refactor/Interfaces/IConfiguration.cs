/*
 * Declares access to the supported Download Center operating systems and to the application's
 * version details.
 */
using System.Collections.Generic;
using DSACore.Models;
using DSACore.WcfModels;

namespace DSACore.Refactor.Interfaces
{
    public interface IConfiguration
    {
        List<DownloadCenterOperatingSystem> GetOperatingSystems();
        DsaVersionDetails GetVersion();
    }
}
