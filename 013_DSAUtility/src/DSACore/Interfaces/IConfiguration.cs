using System.Collections.Generic;
using DSACore.Models;
using DSACore.WcfModels;

namespace DSACore.Interfaces
{
    /// <summary>
    /// GetVersion returns non-null details or throws; GetOperatingSystems gives the supported
    /// OS list or throws.
    /// </summary>
    public interface IConfiguration
    {
        List<DownloadCenterOperatingSystem> GetOperatingSystems();
        DsaVersionDetails GetVersion();
    }
}
