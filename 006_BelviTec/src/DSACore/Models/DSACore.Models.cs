/*
 * Declares the client's copies of the service's data contracts. Only members marked DataMember are
 * serialized, a member the service omits keeps its default (null, false, 0), and extra elements
 * are ignored. The default contract name and namespace come from the class name and CLR namespace,
 * so the event classes in DSACore and the models in DSACore.Models differ in contract namespace,
 * and renaming or moving a class changes what it matches. AvailableUpdate gathers one update's
 * parts, and AutoDetectResult returns them as an array with the detected OS and board.
 */
using System;
using System.Runtime.Serialization;
using Intel.DSADownloadCenter;

// The data contracts of the IDsa contract (Reference.cs) that the client sends and receives, with the members
// its callers use (DownloadCenterOperatingSystem is 005's, linked by BelviTec.csproj).
namespace DSACore.Models
{
    /// <summary>
    /// One update for this machine, joining the download-center file and record, the manifest
    /// component, the driver and device it concerns, and its install state; each part is its own
    /// contract and may arrive null.
    /// </summary>
    [DataContract]
    public class AvailableUpdate
    {
        [DataMember]
        public DownloadCenterFile File { get; set; }

        [DataMember]
        public DownloadCenterRecord DownloadCenterRecord { get; set; }

        [DataMember]
        public ManifestComponent Component { get; set; }

        [DataMember]
        public Driver Driver { get; set; }

        [DataMember]
        public Device Device { get; set; }

        [DataMember]
        public InstallationInfo InstallationInfo { get; set; }

        [DataMember]
        public string HwSignature4IdParsed { get; set; }

        [DataMember]
        public string DisplayVersion { get; set; }

        [DataMember]
        public string DisplayInstalledVersion { get; set; }

        /// <summary>
        /// A DataMember, so the user's choice is serialized with the update like the rest of its
        /// data.
        /// </summary>
        [DataMember]
        public bool IsSelectedForDownload { get; set; }
    }

    [DataContract]
    public class Driver
    {
        [DataMember]
        public bool Is4Id { get; set; }

        [DataMember]
        public string InfFile { get; set; }
    }

    /// <summary>
    /// ClassGuid is a string, not a Guid, so it holds whatever text the service sends; parse it
    /// with Guid.Parse before comparing it to a Guid value.
    /// </summary>
    [DataContract]
    public class Device
    {
        [DataMember]
        public string ClassGuid { get; set; }
    }

    [DataContract]
    public class InstallationInfo
    {
        [DataMember]
        public InstallationState InstallationState { get; set; }

        [DataMember]
        public bool IsInstalled { get; set; }

        [DataMember]
        public bool IsInstallSuccessful { get; set; }

        [DataMember]
        public string InstallResult { get; set; }

        [DataMember]
        public string DownloadedFileDirectory { get; set; }

        [DataMember]
        public string WmiVersionBeforeInstall { get; set; }

        [DataMember]
        public string WmiVersionAfterInstall { get; set; }
    }

    [DataContract]
    public class DriverInstallHistory
    {
        [DataMember]
        public string DriverId { get; set; }

        [DataMember]
        public string DriverName { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string DownloadFolder { get; set; }

        [DataMember]
        public DateTime DownloadDate { get; set; }

        /// <summary>
        /// Nullable while DownloadDate is not, so an entry that was downloaded but never installed
        /// can carry no install date.
        /// </summary>
        [DataMember]
        public DateTime? InstallDate { get; set; }

        [DataMember]
        public string DriverVersion { get; set; }

        [DataMember]
        public string PackageVersion { get; set; }

        [DataMember]
        public int OsId { get; set; }

        [DataMember]
        public int ProductNameId { get; set; }
    }

    [DataContract]
    public class LogMessage
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// One download: the file and its URL, its expected size and hash, the version text, and the
    /// ThreadedDownload that tracks its state and folder.
    /// </summary>
    [DataContract]
    public class Download
    {
        [DataMember]
        public string DownloadRecordId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string FileUrl { get; set; }

        /// <summary>
        /// A long like DownloadCenterFile.Size and the byte counts of DataReceivedEventArgs, so
        /// files over 2 GiB fit.
        /// </summary>
        [DataMember]
        public long ExpectedFileSize { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string InstalledVersion { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public DateTime ReleaseDate { get; set; }

        [DataMember]
        public string Hash { get; set; }

        [DataMember]
        public ThreadedDownload ThreadedDownload { get; set; }
    }

    [DataContract]
    public class ThreadedDownload
    {
        [DataMember]
        public DownloadState DownloadState { get; set; }

        [DataMember]
        public bool IsDownloaded { get; set; }

        [DataMember]
        public string DownloadDirectory { get; set; }
    }

    /// <summary>
    /// One poll's news of a download: data received, or why it stopped.
    /// </summary>
    [DataContract]
    public class DownloadProgress
    {
        /// <summary>
        /// Either member is null when the service leaves it out, so test each before reading it.
        /// </summary>
        [DataMember]
        public DataReceivedEventArgs DataReceived { get; set; }

        [DataMember]
        public DownloadStoppedEventArgs DownloadStopped { get; set; }
    }

    [DataContract]
    public class ProductGroup
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class IntelMotherboard
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool IsIntel { get; set; }
    }

    [DataContract]
    public class AutoDetectResult
    {
        /// <summary>
        /// May be null (member omitted) as well as empty, so check for both before iterating.
        /// </summary>
        [DataMember]
        public AvailableUpdate[] AvailableUpdates { get; set; }

        [DataMember]
        public DownloadCenterOperatingSystem OperatingSystem { get; set; }

        [DataMember]
        public IntelMotherboard IntelMotherboard { get; set; }
    }

    [DataContract]
    public class DsaVersionDetails
    {
        /// <summary>
        /// A System.Version rather than text, so versions compare by component with its operators:
        /// 1.10 is greater than 1.9, unlike in a string comparison.
        /// </summary>
        [DataMember]
        public Version VersionNumber { get; set; }

        [DataMember]
        public string DownloadUrl { get; set; }

        [DataMember]
        public bool IsCriticalUpdate { get; set; }

        [DataMember]
        public string LaunchFilePath { get; set; }

        [DataMember]
        public bool Is32BitApp { get; set; }
    }

    /// <summary>
    /// Named by the contract (GetLastScanDetails); no caller reads it.
    /// </summary>
    [DataContract]
    public class AutoDetectDetails
    {
    }

    /// <summary>
    /// Named by the contract (GetInstallProgress); no caller reads it.
    /// </summary>
    [DataContract]
    public class InstallProgress
    {
    }
}

namespace DSACore
{
    /// <summary>
    /// Byte counts of one driver's download; progress is BytesReceived * 100 / TotalSize, e.g.
    /// 1,000,000 of 4,000,000 gives 25, and a TotalSize of 0 has to be caught before dividing.
    /// </summary>
    [DataContract]
    public class DataReceivedEventArgs
    {
        [DataMember]
        public string DriverId { get; set; }

        [DataMember]
        public long BytesReceived { get; set; }

        [DataMember]
        public long TotalSize { get; set; }
    }

    [DataContract]
    public class DownloadStoppedEventArgs
    {
        [DataMember]
        public string DriverId { get; set; }

        [DataMember]
        public DownloadStoppedState StoppedState { get; set; }
    }
}
