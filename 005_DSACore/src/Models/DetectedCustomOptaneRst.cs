namespace DSACore.Models
{
    /// <summary>
    /// Optane or RST software found installed, with the storage device (RAID or AHCI controller)
    /// whose driver gave its version.
    /// </summary>
    public class DetectedCustomOptaneRst : DetectedSoftware
    {
        public Device MatchedDevice { get; set; }
    }
}
