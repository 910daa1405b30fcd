using System.Threading.Tasks;
using DSACore.Models;

namespace DSACore.Interfaces
{
    /// <summary>
    /// Facts of the running computer: its OS, its Intel product id (null when it is no Intel
    /// system), the Intel BIOS version ("UNKNOWN" when it cannot be read) and whether the OS is LTSB.
    /// </summary>
    public interface ISystemInformation
    {
        DetectedOperatingSystem GetOperatingSystem();
        Task<int?> GetIntelSystemId();
        string GetIntelSystemBiosVersion();
        bool IsOsLtsb();
    }
}
