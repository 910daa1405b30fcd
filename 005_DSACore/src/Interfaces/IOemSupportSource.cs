using System.Collections.Generic;
using DSACore.Models;

namespace DSACore.Interfaces
{
    /// <summary>
    /// The list of manufacturers with their support links; empty when it cannot be had.
    /// </summary>
    public interface IOemSupportSource
    {
        List<OemSupport> GetManufacturerList();
    }
}
