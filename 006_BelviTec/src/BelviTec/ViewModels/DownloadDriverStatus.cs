/*
 * Enumerates the states a driver download can report, from queued through downloaded, failed or
 * unavailable.
 */
namespace BelviTec.ViewModels
{
    public enum DownloadDriverStatus
    {
        Downloaded,
        Downloading,
        Paused,
        Failed,
        Cancelled,
        Queued,
        Timeout,
        Unavailable
    }
}
