/*
 * Enumerates the machine's devices through a replaceable delegate that defaults to the interop
 * enumerator and wraps each interop result in a Device. SetEnumerateDevices swaps the source.
 * EnumerateDevices passes the caller's exception list to whichever delegate is current, so errors
 * are gathered in that list rather than thrown.
 */
namespace DSACore.Controllers.Computer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DSACore.Interfaces;
    using DSACore.Models;

    public class DevicesSource : IDevicesSource
    {
        private Func<List<Exception>, List<Device>> _enumerateDevices;

        public void SetEnumerateDevices(Func<List<Exception>, List<Device>> enumerateDevices)
        {
            this._enumerateDevices = enumerateDevices;
        }

        public List<Device> EnumerateDevices(List<Exception> exceptions)
        {
            return this._enumerateDevices(exceptions);
        }

        private static List<Device> EnumerateDevices_Interop(List<Exception> exceptions)
        {
            var interopDevices = new Interop.DeviceEnumerator().EnumerateDevices(exceptions);

            var devices = new List<Device>(interopDevices.Count);
            devices.AddRange(interopDevices.Select(interopDevice => new Device(interopDevice)));

            return devices;
        }

        public DevicesSource()
        {
            this._enumerateDevices = EnumerateDevices_Interop;
        }
    }
}
