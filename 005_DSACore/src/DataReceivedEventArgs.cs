using System;

namespace DSACore
{
    public delegate void DataReceivedRestEvent(object sender, DataReceivedRestEventArgs e);

    /// <summary>
    /// Carries download progress for a driver identified by a string id.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored exactly as passed. Nothing checks that bytesReceived stays within
        /// totalSize or that either is non-negative.
        /// </summary>
        public DataReceivedEventArgs(string driverId, long bytesReceived, long totalSize)
        {
            DriverId = driverId;
            BytesReceived = bytesReceived;
            TotalSize = totalSize;
        }

        /// <summary>
        /// The id of the driver whose download is being tracked.
        /// </summary>
        public String DriverId { get; set; }

        public long BytesReceived { get; set; }

        public long TotalSize { get; set; }
    }

    /// <summary>
    /// Same progress data as DataReceivedEventArgs, but the driver is identified by an integer id.
    /// </summary>
    public class DataReceivedRestEventArgs : EventArgs
    {
        public DataReceivedRestEventArgs(int driverId, long bytesReceived, long totalSize)
        {
            DriverId = driverId;
            BytesReceived = bytesReceived;
            TotalSize = totalSize;
        }

        /// <summary>
        /// The id of the driver whose download is being tracked.
        /// </summary>
        public int DriverId { get; set; }

        public long BytesReceived { get; set; }

        public long TotalSize { get; set; }
    }
}
