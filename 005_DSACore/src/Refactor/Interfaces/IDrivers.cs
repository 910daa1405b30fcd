using System.Collections.Generic;
using DSACore.Refactor.Models;
using System.Threading.Tasks;

namespace DSACore.Refactor.Interfaces
{
    /// <summary>
    /// GetDriversOld returns the driver list; GetDrivers returns no data.
    /// </summary>
    public interface IDrivers
    {
        Task<List<Driver>> GetDriversOld(List<Device> devices);
        Task GetDrivers(List<Device> devices);
    }
}
