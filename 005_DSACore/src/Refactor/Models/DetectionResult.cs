using DSACore.Models;
using System.Collections.Generic;

namespace DSACore.Refactor.Models
{
    /// <summary>
    /// Output of one detection pass: the board, the matched software and the inventory it was
    /// matched against.
    /// </summary>
    public class DetectionResult
    {
        public IntelMotherboard IntelMotherboard { get; set; }
        public List<AvailableSoftware> AvailableSoftware { get; set; }
        public SystemInventory SystemInventory { get; set; }
    }
}
