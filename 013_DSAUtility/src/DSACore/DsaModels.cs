/*
 * Declares the enums the core library uses for software kinds, download and install progress,
 * self-update outcomes, and system-information gathering and report settings. Most members take
 * their positions counted from zero; DownloadState is the exception.
 */
namespace DSACore
{
    public enum AvailableSoftwareType
    {
        Driver,
        Software,
        Bios,
        CustomOptaneRst
    }

    /// <summary>
    /// Unstarted through Downloaded take the values 0 to 5 by position.
    /// </summary>
    public enum DownloadState
    {
        Unstarted,
        Failed,
        Queued,
        Downloading,
        Paused,
        Downloaded,
        /// <summary>
        /// Cancelled is pinned to 9, leaving 6 to 8 unused, and the members after it continue from
        /// there: Unavailable is 10, Timeout 11 and WriteError 12.
        /// </summary>
        Cancelled = 9,
        Unavailable,
        Timeout,
        WriteError
    }

    public enum InstallationStatus
    {
        Success,
        Failed,
        AwaitingReboot,
        Canceled,
        Unstarted,
        Installing,
        ImmediateReboot,
        CheckingYourSystem
    }

    public enum SelfUpdateResult
    {
        Success,
        NoUpdateNeeded,
        FailedToGetServerVersion,
        FailedToDownloadFile,
        FailedToStartInstaller,
        FailedToGetLocalVersion
    }

    public enum SystemGatherNodeFilterMatch
    {
        Exact,
        Contains
    }

    public enum SystemGatherNodeType
    {
        Default,
        WmiClassCollapse,
        WmiClassInstances
    }

    public enum SystemGatherNodeWmiFilterType
    {
        None,
        LogicalDisk
    }

    /// <summary>
    /// Unknown is 0, so an unset field of this type reads as Unknown.
    /// </summary>
    public enum SystemGatherQueryType
    {
        Unknown,
        Resources,
        WmiProperties,
        WmiProperty,
        WmiComputerSystem,
        WmiDriverProperty,
        RegistryValue,
        RegistryDotNetFrameworkVersions,
        RegistryDefaultInternetBrowser,
        RegistryInstalledInternetBrowsers
    }

    /// <summary>
    /// None is 0 and is therefore the default value of an unset field of this type.
    /// </summary>
    public enum SystemGatherQueryValueConversionType
    {
        None,
        Culture,
        BytesToGbsRound,
        BytesToGbs,
        KbsToGbs,
        MbsToGbs,
        FixedWidthDate,
        OnOff,
        DeviceAvailability,
        ConfigManagerErrorCode,
        ProcessorArchitecture,
        ProcessorVoltage,
        SystemType,
        ChipsetName,
        IntelBios,
        NucFix,
        Revision,
        ProcessorId
    }

    public enum SystemReportCategory
    {
        Unknown,
        Computer,
        OperatingSystem,
        Processor,
        Chipset,
        Graphics,
        Audio,
        NetworkingAndIo,
        Memory,
        Storage,
        Other
    }

    public enum SystemReportOutputType
    {
        Unknown,
        Html
    }

    public enum WmiDriverProperty
    {
        Unknown,
        DriverProviderName,
        DriverName,
        DriverVersion,
        DriverDate,
        DeviceLocation
    }
}
