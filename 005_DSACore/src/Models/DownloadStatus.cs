namespace DSACore.Models
{
    /// <summary>
    /// Progress of one download: its state, the file size and the bytes received so far.
    /// </summary>
    public class DownloadStatus
    {
        public DownloadState Status { get; set; }
        public long Size { get; set; }
        public long BytesDownloaded { get; set; }
    }
}
