/*
 * Download states shown per driver, including paused, timed-out and unavailable cases.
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
