/*
 * Serves a fixed, built-in list of Windows desktop and server operating systems through the same
 * interface as the downloading configuration class. DownloadCenterOperatingSystemController
 * switches to it when its configured source throws, so operating system matching can still work
 * without the online list. Version details are not available from it: GetVersion always throws
 * NotSupportedException.
 */
using System.Collections.Generic;
using DSACore.Models;
using DSACore.Interfaces;
using DSACore.WcfModels;

namespace DSACore.Controllers.Network
{
    public class ConfigurationFallbackController : IConfiguration
    {
        public List<DownloadCenterOperatingSystem> GetOperatingSystems()
        {
            // Every call returns the same static list instance, so a caller that changes the
            // result changes it for all later callers.
            return _operatingSystems;
        }

        /// <summary>
        /// Entries pair a Windows kernel version string with bitness and a server flag. Matching
        /// compares those three fields and then yields the entry's Id and Name. For example,
        /// Windows 8.1 is "6.3" and Windows 10 is "10.0".
        /// </summary>
        private static readonly List<DownloadCenterOperatingSystem> _operatingSystems = new List<DownloadCenterOperatingSystem>
        {
            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "6.3", Id = 75237, Name = "Windows® 8.1, 32-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = true, IsServer = false, Version = "6.3", Id = 75941, Name = "Windows® 8.1, 64-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "6.0", Id = 42031, Name = "Windows® Vista, 32-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = true, IsServer = false, Version = "6.0", Id = 42016, Name = "Windows® Vista, 64-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "6.2", Id = 66975, Name = "Windows® 8, 32-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = true, IsServer = false, Version = "6.2", Id = 66976, Name = "Windows® 8, 64-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "6.1", Id = 42655, Name = "Windows® 7, 32-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = true, IsServer = false, Version = "6.1", Id = 42656, Name = "Windows® 7, 64-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "10.0", Id = 88001, Name = "Windows® 10, 32-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = true, IsServer = false, Version = "10.0", Id = 88002, Name = "Windows® 10, 64-bit*" },

            new DownloadCenterOperatingSystem { Is64Bit = true, IsServer = true, Version = "6.0", Id = 66857, Name = "Windows® Server 2008 R2*" },

            new DownloadCenterOperatingSystem { Is64Bit = true, IsServer = true, Version = "6.2", Id = 78186, Name = "Windows® Server 2012" },

            new DownloadCenterOperatingSystem { Is64Bit = true, IsServer = true, Version = "6.3", Id = 77654, Name = "Windows® Server 2012 R2*" }
        };

        public DsaVersionDetails GetVersion()
        {
            // Callers that need version details must use another IConfiguration implementation.
            throw new System.NotSupportedException();
        }
    }
}
