using System.Collections.Generic;
using DSACore.Refactor.Models;

namespace DSACore.Refactor.Interfaces
{
    /// <summary>
    /// Synchronous device enumeration.
    /// </summary>
    public interface IDevicesSource
    {
        List<Device> EnumerateDevices();
    }
}
