namespace DSACore.Models
{
    /// <summary>
    /// Groups the motherboard, device list and BIOS details for one scan.
    /// </summary>
    public class HardwareDetectResult
    {
        public IntelMotherboard IntelMotherboard { get; set; }
        public System.Collections.Generic.List<Device> Devices { get; set; }
        public Bios Bios { get; set; }
    }
}
