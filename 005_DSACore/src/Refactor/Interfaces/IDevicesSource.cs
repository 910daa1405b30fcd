using System;
using System.Collections.Generic;
using DSACore.Models;

namespace DSACore.Interfaces
{
    /// <summary>
    /// Synchronous device enumeration; errors of single devices are added to the list.
    /// </summary>
    public interface IDevicesSource
    {
        List<Device> EnumerateDevices(List<Exception> exceptions);
    }
}
