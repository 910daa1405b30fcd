/*
 * Event data for a stopped download in two forms: one keyed by a string driver id with a
 * DownloadStoppedState and a status message, and a REST form keyed by an int driver id with a
 * DownloadState, whose handlers take the delegate below.
 */
using System;

namespace DSACore
{
    public delegate void DownloadStoppedRestEvent(object sender, DownloadStoppedRestEventArgs e);

    public class DownloadStoppedEventArgs : EventArgs
    {
        public DownloadStoppedEventArgs(string driverId, DownloadStoppedState stoppedState, string message)
        {
            DriverId = driverId;
            StoppedState = stoppedState;
            StatusMessage = message;
        }

        public string DriverId { get; set; }
        public string StatusMessage { get; set; }

        public DownloadStoppedState StoppedState { get; set; }
    }

    public class DownloadStoppedRestEventArgs : EventArgs
    {
        public DownloadStoppedRestEventArgs(int driverId, DownloadState stoppedState)
        {
            DriverId = driverId;
            Status = stoppedState;
        }

        /// <summary>
        /// The id of the driver whose download has stopped.
        /// </summary>
        public int DriverId { get; set; }

        public DownloadState Status { get; set; }

        /// <summary>
        /// The constructor never sets this, so it stays false unless a caller assigns it after
        /// construction.
        /// </summary>
        public bool WasQueued { get; set; }
    }
}
