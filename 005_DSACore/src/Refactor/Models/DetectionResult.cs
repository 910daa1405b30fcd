using System.Collections.Generic;

namespace DSACore.Models
{
    /// <summary>
    /// Output of one detection pass: the board, the matched software and the inventory it was
    /// matched against; a full scan also gives the path of the system report.
    /// </summary>
    public class DetectionResult
    {
        public IntelMotherboard IntelMotherboard { get; set; }
        public List<AvailableSoftware> AvailableSoftware { get; set; }
        public SystemInventory SystemInventory { get; set; }
        public DownloadCenterOperatingSystem OperatingSystem { get; set; }
        public bool IsIntelSystem { get; set; }
        public string SystemInventoryReportPath { get; set; }
    }
}
