using DSACore.Models;

namespace DSACore.Interfaces
{
    /// <summary>
    /// The download-center operating system of the running OS; null when it is not supported.
    /// </summary>
    public interface IDownloadCenterOperatingSystem
    {
        DownloadCenterOperatingSystem GetDownloadCenterOs();
    }
}
