/*
 * Declares an asynchronous device listing; DetectionController blocks on its result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DSACore.Models;

namespace DSACore.Interfaces
{
    public interface IDevices
    {
        Task<List<Device>> GetDevices();
    }
}
