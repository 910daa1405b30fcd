/*
 * Data contract of strings and flags for one driver. It covers hardware detection, the currently
 * installed driver and package, the package offered for download, and the install outcome.
 * DownloadRecord fills the Available* fields, RegistrySubkey and InstallerCmdLine while parsing.
 * Its IsInstalled check then compares the Available* values with the Current* ones. Every member
 * is a plain auto-property with no logic of its own.
 */
using System;
using System.Runtime.Serialization;
using DSACore.Protocols;

namespace DSACore.Models
{
    //Driver class contains both Download Center & Detection info.
    [DataContract]
    public class DriverInfo
    {
        [DataMember]
        public bool HardwareFound { get; set; }

        [DataMember]
        public string HwSignature { get; set; }      
        
        [DataMember]
        public string HwDescription { get; set; }

        [DataMember]
        public string RegistrySubkey { get; set; }
        
        [DataMember]
        public bool HardwareInstalled { get; set; }

        [DataMember]
        public string CurrentDriverDate { get; set; }
        [DataMember]
        public string CurrentDriverVersion { get; set; }
        [DataMember]
        public string CurrentDriverDescription { get; set; }
        [DataMember]
        public string CurrentDriverManufacturer { get; set; }

        [DataMember]
        public string CurrentPackageDate { get; set; }
        [DataMember]
        public string CurrentPackageVersion { get; set; }

        /// <summary>
        /// Kept as text rather than DateTime, because DownloadRecord.IsInstalled compares it to
        /// CurrentPackageDate as strings, ignoring case.
        /// </summary>
        [DataMember]
        public string AvailablePackageDate  { get; set; }

        [DataMember]
        public string AvailablePackageVersion { get; set; }

        [DataMember]
        public string AvailablePackageName { get; set; }

        [DataMember]
        public string AvailablePackagePath { get; set; }

        [DataMember]
        public string InstallErrorInfo { get; set; }
        /// <summary>
        /// This has no DataMember attribute, so DataContractSerializer leaves it out. Is4Id below
        /// is left out the same way.
        /// </summary>
        public string InstallerCmdLine { get; set; }

        [DataMember]
        public string LogFileDirectory { get; set; }

        [DataMember]
        public string InfFile { get; set; }

        public bool Is4Id { get; set; }
        [DataMember]
        public int DriverId { get; set; }

        [DataMember]
        public string DriverClassGuid { get; set; } 

        //two attributes for track install result. 
        [DataMember]
        public string VersionBeforeInstallation { get; set; }

        [DataMember]
        public string VersionAfterInstallation { get; set; }

        [DataMember]
        public string DownloadedUrl { get; set; }

        [DataMember]
        public bool IsInstallSuccessful { get; set; }

        [DataMember]
        public string Region { get; set; }

        [DataMember]
        public string InstallResult { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string OS { get; set; }

        [DataMember]
        public string Bitness { get; set; }

        [DataMember]
        public string Type { get; set; }


        /// <summary>
        /// These assignments set the values a bool already defaults to, spelling out the starting
        /// state of a new record.
        /// </summary>
        public DriverInfo()
        {
            HardwareInstalled = false;
            HardwareFound = false;
            Is4Id = false;
            IsInstallSuccessful = false;
        }


    }
}
