/*
 * Serves a fixed, built-in operating-system list, while version details still come from a
 * Configuration instance that downloads them. GetOperatingSystems needs no network. GetVersion
 * does need it, and throws when that download or parse fails.
 */
using System.Collections.Generic;
using DSACore.Interfaces;
using DSACore.Models;
using DSACore.WcfModels;

namespace DSACore.Network
{
    public class ConfigurationFallback : IConfiguration
    {
        readonly Configuration _configuration;

        /// <summary>
        /// Holds thirteen entries, built once per instance. GetOperatingSystems returns this same
        /// list object on every call, so any change a caller makes shows up in later calls on the
        /// same instance.
        /// </summary>
        readonly List<DownloadCenterOperatingSystem> _operatingSystems = new List<DownloadCenterOperatingSystem>()
        {
            new DownloadCenterOperatingSystem{ Is64Bit = false, IsServer = false, Version = "6.3", Id = 75237, Name="Windows® 8.1, 32-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = true, IsServer = false, Version = "6.3", Id = 75941, Name="Windows® 8.1, 64-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = false, IsServer = false, Version = "6.0", Id = 42031, Name="Windows® Vista, 32-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = true, IsServer = false, Version = "6.0", Id = 42016, Name="Windows® Vista, 64-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = false, IsServer = false, Version = "6.2", Id = 66975, Name="Windows® 8, 32-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = true, IsServer = false, Version = "6.2", Id = 66976, Name="Windows® 8, 64-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = false, IsServer = false, Version = "6.1", Id = 42655, Name="Windows® 7, 32-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = true, IsServer = false, Version = "6.1", Id = 42656, Name="Windows® 7, 64-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = false, IsServer = false, Version = "10.0", Id = 88001, Name="Windows® 10, 32-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = true, IsServer = false, Version = "10.0", Id = 88002, Name="Windows® 10, 64-bit*"},
            new DownloadCenterOperatingSystem{ Is64Bit = true, IsServer = true, Version = "6.0", Id = 66857, Name="Windows® Server 2008 R2*"},
            new DownloadCenterOperatingSystem{ Is64Bit = true, IsServer = true, Version = "6.2", Id = 78186, Name="Windows® Server 2012"},
            new DownloadCenterOperatingSystem{ Is64Bit = true, IsServer = true, Version = "6.3", Id = 77654, Name="Windows® Server 2012 R2*"}
        };

        public List<DownloadCenterOperatingSystem> GetOperatingSystems()
        {
            return _operatingSystems;
        }

        public DsaVersionDetails GetVersion()
        {
            // Uses the inner Configuration's default download delegate, because this class exposes
            // no setter to swap it.
            return _configuration.GetVersion();
        }

        public ConfigurationFallback()
        {
            // Each fallback creates its own Configuration, whose delegates point at the download
            // methods.
            _configuration = new Configuration();
        }       
    }
}
