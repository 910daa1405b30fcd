using System.Collections.Generic;

namespace DSACore.Models
{
    /// <summary>
    /// A computer manufacturer with its support and software pages; a system or board
    /// manufacturer that contains one of the match patterns belongs to it. Read from the JSON list.
    /// </summary>
    public class OemSupport
    {
        public string ManufacturerName { get; set; }
        public string SupportLink { get; set; }
        public string SoftwareLink { get; set; }
        public List<string> ManufacturerMatchPatterns { get; set; } = new List<string>();
    }
}
