/*
 * Holds one driver package from the download center, built from an XML fragment. The internal
 * constructor creates the language dictionary and passes the text to ParseXml, which fills the
 * privately set fields. ParseXml also copies the available date, version, file name, registry
 * subkey and command line into the DriverInfo held in DetectionInfo. The Current* values of that
 * DriverInfo are not set here. IsInstalled and InstalledVersion read them alongside the available
 * ones, and the whole record travels as a data contract.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Serialization;
using System.Xml;

namespace DSACore.Models
{
    [DataContract]
    public class DownloadRecord
    {
        [DataMember]
        public string Id { get;  private set; }
        [DataMember]
        public List<string> HardwareSignatures { get; private set; }
        [DataMember]
        public bool IntelComponent { get; private set; }
        [DataMember]
        public string Status { get; private set; }
        [DataMember]
        public DateTime Release_Date { get; private set; }
        [DataMember]
        public Dictionary<string, LocalizedDriverDetails> DriverDetailsByLanguage { get; private set; }
        [DataMember]
        public string Version { get; private set; }
        [DataMember]
        public string File_Url { get; private set; }
        [DataMember]
        public string File_Name { get; private set; }
        [DataMember]
        public long ExpectedFileSize { get; private set; }
        [DataMember]
        public string Installer_Result_Key { get; private set; }
        [DataMember]
        public string Installer_Version_Key { get; private set; }
        [DataMember]
        public string Installer_Reboot_Flag { get; private set; }
        [DataMember]
        public string Installer_Cmd_Line { get; private set; }
        [DataMember]
        public List<int> SupportedOsIds { get; private set; }
        [DataMember]
        public string Type { get; private set; }

        /// <summary>
        /// Explicit override for InstalledVersion. While it is null or empty, the getter derives a
        /// value from DetectionInfo instead.
        /// </summary>
        private string _installedVersion;
        [DataMember]
        public string InstalledVersion
        {
            get
            {
                // Precedence is the explicit value, then the current package version, then the
                // current driver version. For example, with no explicit value, an empty package
                // version and a driver version of "1.2.3", the getter returns "1.2.3". After
                // setting "2.0" it returns "2.0".
                if (string.IsNullOrEmpty(_installedVersion))
                {
                    if (!string.IsNullOrEmpty(DetectionInfo.CurrentPackageVersion))
                    {
                        return DetectionInfo.CurrentPackageVersion;
                    }
                    return DetectionInfo.CurrentDriverVersion;
                }
                else
                {
                    return _installedVersion;
                }
            }
            set
            {
                _installedVersion = value;
            }
        }

        /// <summary>
        /// ParseXml sets this to true only when Status is exactly "Latest". The public setter lets
        /// other code change it later.
        /// </summary>
        [DataMember]
        public bool IsCurrent { get; set; }
        [DataMember]
        public bool IsSelectedForDownload { get; set; }

        [DataMember]
        public bool IsDownloadable { get; set; }
        [DataMember]
        public bool IsEnabled { get; set; }        
        [DataMember]
        public bool IsChecked { get; set; }
        [DataMember]
        public InstallSpecialCase InstallSpecialCase { get; set; }
        
        [DataMember]
        public bool Is4Id { get; internal set; }

        /// <summary>
        /// Created with the record so that ParseXml can write the available-package fields into it
        /// without a null check.
        /// </summary>
        private DriverInfo _detectionInfo = new DriverInfo();
		private bool _isInstalled;
        private RebootFlag _rebootFlag;

        [DataMember]
        public bool IsInstalled { get {
            // True only when the available package date and version both equal the current ones,
            // ignoring case. The comparison is on raw strings, so "1.0" and "1.00" differ. Equals
            // is called on the Available values, which ParseXml fills from Release_Date and
            // Version.
            return DetectionInfo.AvailablePackageDate.Equals(DetectionInfo.CurrentPackageDate, StringComparison.OrdinalIgnoreCase) &&
                DetectionInfo.AvailablePackageVersion.Equals(DetectionInfo.CurrentPackageVersion, StringComparison.OrdinalIgnoreCase); 
        } private set { _isInstalled = value; } }
        [DataMember]
        public InstallationState InstallationState { get; set; }
        [DataMember]
        public RebootFlag InstallRebootFlag {
            get
            {
                // Converts the raw Installer_Reboot_Flag text to a RebootFlag member name,
                // ignoring case, each time it is read. Enum.Parse throws for null text or text
                // that names no member.
                return (RebootFlag)Enum.Parse(typeof(RebootFlag), Installer_Reboot_Flag, true);
            }
            private set { _rebootFlag = value; }
        }

        [DataMember]
        public DriverInfo DetectionInfo { get => _detectionInfo; private set => _detectionInfo = value; }
        [DataMember]
        public string PreferedLanguage { get; set; }

        internal string HardwareSignature { get; set; }

    	internal string Name()
        {
            // Lookup order is the preferred language, then "en", then an empty string. For
            // example, with PreferedLanguage "de" and only "en" and "fr" entries, the English name
            // is returned.
            if (this.DriverDetailsByLanguage.ContainsKey(this.PreferedLanguage))
            {
                return this.DriverDetailsByLanguage[this.PreferedLanguage].Name;
            }
            else if(this.DriverDetailsByLanguage.ContainsKey("en"))
            {
                return this.DriverDetailsByLanguage["en"].Name;
            }
            else //If Both preferred language & English are not available. Return empty string.
            {
                return "";
            }
        }

        public override string ToString()
        {
            // Id holds the File_Url text taken by ParseXml, so a record prints as its download
            // URL.
            return Id;
        }

        internal void LogDownloadRecord()
        {
            string osIdsString = "";
            // SupportedOsIds and HardwareSignatures are created only when ParseXml found the OSes
            // and HardwareSignatures elements. These loops need both lists to be set.
            foreach (int osId in this.SupportedOsIds)
            {
                osIdsString += osId + ",";
            }

            // Drops the trailing comma. For example, ids 7 and 10 build "7,10," which becomes
            // "7,10", and a single id 5 turns "5," into "5". An empty list leaves "" unchanged.
            if (osIdsString.Length > 1)
            {
                osIdsString = osIdsString.Remove(osIdsString.Length - 1);
            }

            // Each signature becomes its own one-entry dictionary, so the logger receives a list
            // of HardwareSignature items rather than one joined string.
            List<Dictionary<string, object>> driverSignatures = new List<Dictionary<string, object>>();
            foreach (string driverSignature in this.HardwareSignatures)
            {
                Dictionary<string,object> driverSignatureDict = new Dictionary<string, object>() { { "HardwareSignature", driverSignature } };
                driverSignatures.Add(driverSignatureDict);
            }

            // Non-string values are converted to text first. The release date uses
            // DateTime.ToString with the current culture.
            Dictionary<string, object> downloadRecord = new Dictionary<string, object>()
            {
                {"Type", this.Type},
                {"HardwareSignatures", driverSignatures},
                {"IntelComponent", this.IntelComponent.ToString()},
                {"Status", this.Status},
                {"ReleaseDate", this.Release_Date.ToString()},
                {"Version", this.Version},
                {"FileUrl", this.File_Url},
                {"FileName", this.File_Name},
                {"ExpectedFileSize", this.ExpectedFileSize.ToString()},
                {"InstallerResultKey", this.Installer_Result_Key},
                {"InstallerVersionKey", this.Installer_Version_Key},
                {"InstallerRebootFlag", this.Installer_Reboot_Flag},
                {"InstallerCmdLine", this.Installer_Cmd_Line},
                {"SupportedOsIds", osIdsString}
            };

            LoggingController.LogElement("Hardware/IntelMotherboard/DownloadRecords", "DownloadRecord", downloadRecord);
        }

        

        internal FileType GetFileType()
        {
            
            // Each check ignores case using the invariant culture, so "SETUP.EXE" gives Exe. Any
            // other ending, including no extension, gives Unsupported. File_Name must already be
            // set by ParseXml.
            if (this.File_Name.EndsWith(".exe", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                return FileType.Exe;
            }
            if (this.File_Name.EndsWith(".msi", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                return FileType.Msi;
            }
            if (this.File_Name.EndsWith(".zip", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                return FileType.Zip;
            }
            return FileType.Unsupported;
        }

        private void ParseXml(string driverInformationXml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // A null resolver stops LoadXml from resolving external resources such as DTDs
            // referenced by the text.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(driverInformationXml);
            // The record element is taken as the document's first child node, and its child
            // elements are looked up by name.
            XmlNode node = xmlDocument.FirstChild;
            if (node != null)
            {
                try
                {
                    // File_Url is read before any null check. If it is missing, a
                    // NullReferenceException jumps to the handler below and every field after this
                    // point keeps its default.
                    Id = node["File_Url"].InnerText;
                    XmlNode languagesNode = node["Languages"];
                    if (languagesNode != null)
                    {
                        ExtractDriverDetailsForAllLanguages(languagesNode);
                    }

                    XmlNode signatures = node["HardwareSignatures"];
                    if (signatures != null)
                    {
                        HardwareSignatures = new List<string>();
                        foreach (XmlNode signature in signatures.ChildNodes)
                        {
                            HardwareSignatures.Add(signature.InnerText);
                        }
                    }

                    // Convert.ToBoolean accepts "true" or "false" in any case. Other text throws
                    // FormatException, which the handler below does not catch.
                    if (node["IsComponent"] != null) IntelComponent = Convert.ToBoolean(node["IsComponent"].InnerText);
                    if (node["Status"] != null)
                    {
                        Status = node["Status"].InnerText;
                        // The comparison is ordinal and case-sensitive, so "latest" leaves
                        // IsCurrent false.
                        IsCurrent = String.Compare(Status, "Latest", StringComparison.Ordinal) == 0;
                    }
                    if (node["Release_Date"] != null)
                    {
                        // DateTime.Parse reads the text with the current culture. The raw string
                        // is also kept in AvailablePackageDate, because IsInstalled compares dates
                        // as text.
                        Release_Date = DateTime.Parse(node["Release_Date"].InnerText);
                        DetectionInfo.AvailablePackageDate = node["Release_Date"].InnerText;
                    }
                    if (node["Version"] != null)
                    {
                        Version = node["Version"].InnerText;
                        DetectionInfo.AvailablePackageVersion = Version;
                    }
                    if (node["File_Url"] != null) File_Url = node["File_Url"].InnerText;
                    if (node["File_Name"] != null) { 
                        File_Name = node["File_Name"].InnerText;
                        DetectionInfo.AvailablePackageName = File_Name;
                    }

                    // Parsed with Convert.ToInt32, so the accepted range is that of int before the
                    // value is stored in the long property.
                    if (node["File_Size"] != null) ExpectedFileSize = Convert.ToInt32(node["File_Size"].InnerText);
                    if (node["Installer_Result_Key"] != null) Installer_Result_Key = node["Installer_Result_Key"].InnerText;
                    if (node["Installer_Version_Key"] != null) { 
                        Installer_Version_Key = node["Installer_Version_Key"].InnerText;
                        // Copied into DetectionInfo together with the command line below, so the
                        // detection record carries the installer's registry subkey.
                        DetectionInfo.RegistrySubkey = Installer_Version_Key;
                    }
                    if (node["Installer_Reboot_Flag"] != null) Installer_Reboot_Flag = node["Installer_Reboot_Flag"].InnerText;
                    if (node["Installer_Cmd_Line"] != null) { 
                        Installer_Cmd_Line = node["Installer_Cmd_Line"].InnerText;
                        DetectionInfo.InstallerCmdLine = Installer_Cmd_Line;
                    }
                    XmlNode osIds = node["OSes"];
                    if (osIds != null)
                    {
                        SupportedOsIds = new List<int>();
                        foreach (XmlNode osId in osIds.ChildNodes)
                        {
                            // Each OS child is converted to an int. Non-numeric text throws
                            // FormatException.
                            if (osId.InnerText != null)
                            {
                                SupportedOsIds.Add(Convert.ToInt32(osId.InnerText));
                            }
                        }
                    }

                    if (node["Type"] != null) Type = node["Type"].InnerText;
                }
                catch (NullReferenceException ex)
                {
                    // Only null references are handled here. They are logged through TraceError
                    // without rethrowing, leaving the record partly filled.
                    LoggingController.TraceError(string.Format("Failed to parse download center record: {0}", ex), false);
                }
               
            }
        }

        /// <summary>
        /// Adds one LocalizedDriverDetails per child of Languages, keyed by its Language_Code. Name
        /// and description stay null when their elements are absent.
        /// </summary>
        private void ExtractDriverDetailsForAllLanguages(XmlNode languagesElement)
        {
            foreach(XmlNode localizedDriverDetails in languagesElement.ChildNodes)
            {
                LocalizedDriverDetails driverDetails = new LocalizedDriverDetails();
                if (localizedDriverDetails["Driver_Name"] != null) driverDetails.Name = localizedDriverDetails["Driver_Name"].InnerText;
                if (localizedDriverDetails["Driver_Details"] != null) driverDetails.ShortDescription = localizedDriverDetails["Driver_Details"].InnerText;
                // Language_Code is required, and a missing one raises the NullReferenceException
                // handled in ParseXml. A repeated code makes Add throw ArgumentException, which
                // that handler does not catch.
                DriverDetailsByLanguage.Add(localizedDriverDetails["Language_Code"].InnerText, driverDetails);
            }
        }

        internal DownloadRecord(string driverInformationXml)
        {
            // The dictionary must exist before ParseXml runs, because
            // ExtractDriverDetailsForAllLanguages adds into it.
            DriverDetailsByLanguage = new Dictionary<string, LocalizedDriverDetails>();
            ParseXml(driverInformationXml);
        }
    }
}
