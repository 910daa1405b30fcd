/*
 * Holds one entry of the operating system list JSON and converts it into the model type, turning
 * the integer flags into booleans.
 */
using DSACore.Models;

namespace DSACore.Controllers.Network
{
    // Convert for call to OS list API
    class JsonOperatingSystem
    {
        public string Name { get; set; }
    
        public int EpmId { get; set; }
    
        public string Version { get; set; }
    
        /// <summary>
        /// The -1 default marks a missing field, so ParseOperatingSystems can reject the entry.
        /// </summary>
        public int Is64 { get; set; } = -1;
    
        public int IsServer { get; set; } = -1;
    
        /// <summary>
        /// Only a value of 1 maps to true, so 0 or any other value becomes false.
        /// </summary>
        public DownloadCenterOperatingSystem ToDownloadCenterOperatingSystem()
        {
            return new DownloadCenterOperatingSystem
            {
                Name = Name,
                Is64Bit = Is64 == 1,
                IsServer = IsServer == 1,
                Id = EpmId,
                Version = Version
            };
        }
    }
}
