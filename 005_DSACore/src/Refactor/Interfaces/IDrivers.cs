using System.Collections.Generic;
using DSACore.Models;
using System.Threading.Tasks;

namespace DSACore.Interfaces
{
    /// <summary>
    /// GetDrivers fills each device's Drivers and returns no data.
    /// </summary>
    public interface IDrivers
    {
        Task GetDrivers(List<Device> devices);
    }
}
