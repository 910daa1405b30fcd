/*
 * Builds the list of present devices from one SetupAPI device information set over all classes. It
 * steps through the set by index until the API reports no more items. Each entry becomes a Device
 * with its instance id, class GUID, display name, hardware and compatible ids, and driver key. The
 * set is released in a finally block even when reading throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace DSACore.Interop
{
    /// <summary>
    /// Enumerates the devices present on this computer through SetupAPI. A device that cannot be
    /// read is left out and its error added to the caller's list; a failing enumeration throws.
    /// </summary>
    public class DeviceEnumerator
    {
        public List<Device> EnumerateDevices(List<Exception> errors)
        {
            var devices = new List<Device>();
            // With no class GUID given, DIGCF_ALLCLASSES takes every setup class, and
            // DIGCF_PRESENT keeps only devices attached now.
            var deviceInfoSet = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, null, IntPtr.Zero, SetupApi.DIGCF_PRESENT | SetupApi.DIGCF_ALLCLASSES);
            // Failure here is INVALID_HANDLE_VALUE (-1), not a zero handle.
            if (deviceInfoSet == new IntPtr(-1))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                for (var index = 0; ; index++)
                {
                    // cbSize must hold the structure's size before each enumeration call; a fresh
                    // structure per index carries nothing over from the previous device.
                    var deviceInfoData = new SetupApi.SP_DEVINFO_DATA { cbSize = Marshal.SizeOf(typeof(SetupApi.SP_DEVINFO_DATA)) };
                    if (!SetupApi.SetupDiEnumDeviceInfo(deviceInfoSet, index, ref deviceInfoData))
                    {
                        var error = Marshal.GetLastWin32Error();
                        // ERROR_NO_MORE_ITEMS is the normal end; any other error is recorded and
                        // also ends the loop, keeping the devices already read.
                        if (error != SetupApi.ERROR_NO_MORE_ITEMS)
                        {
                            errors.Add(new Win32Exception(error));
                        }

                        break;
                    }

                    try
                    {
                        // A device whose reading throws is skipped, and the loop goes on with the
                        // next index.
                        devices.Add(ReadDevice(deviceInfoSet, deviceInfoData));
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex);
                    }
                }
            }
            finally
            {
                SetupApi.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }

            return devices;
        }

        private static Device ReadDevice(IntPtr deviceInfoSet, SetupApi.SP_DEVINFO_DATA deviceInfoData)
        {
            // The buffer's capacity is passed as its size; an instance id that does not fit makes
            // the call fail, and that device lands in the error list.
            var deviceId = new StringBuilder(1024);
            if (!SetupApi.SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfoData, deviceId, deviceId.Capacity, out _))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            var friendlyNames = SetupApi.GetStringsProperty(deviceInfoSet, deviceInfoData, SetupApi.SPDRP_FRIENDLYNAME);
            var descriptions = SetupApi.GetStringsProperty(deviceInfoSet, deviceInfoData, SetupApi.SPDRP_DEVICEDESC);
            var driverKeys = SetupApi.GetStringsProperty(deviceInfoSet, deviceInfoData, SetupApi.SPDRP_DRIVER);
            // The name prefers the friendly name and falls back to the device description, or null
            // when neither yields a string; only the first driver key string is kept.
            return new Device(
                deviceId.ToString(),
                deviceInfoData.ClassGuid.ToString("B"),
                friendlyNames.Length > 0 ? friendlyNames[0] : descriptions.Length > 0 ? descriptions[0] : null,
                SetupApi.GetStringsProperty(deviceInfoSet, deviceInfoData, SetupApi.SPDRP_HARDWAREID),
                SetupApi.GetStringsProperty(deviceInfoSet, deviceInfoData, SetupApi.SPDRP_COMPATIBLEIDS),
                driverKeys.Length > 0 ? driverKeys[0] : null);
        }
    }
}
