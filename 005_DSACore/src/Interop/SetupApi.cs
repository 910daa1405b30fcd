/*
 * Declares the SetupAPI entry points, flags and record layout needed to list the devices present
 * and read their properties, plus one helper that reads a string property. A device information
 * set from SetupDiGetClassDevs is walked with SetupDiEnumDeviceInfo by increasing index until it
 * fails with ERROR_NO_MORE_ITEMS. Each SP_DEVINFO_DATA it fills is passed to the property calls,
 * and the set is released with SetupDiDestroyDeviceInfoList.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DSACore.Interop
{
    /// <summary>
    /// The SetupAPI calls that enumerate the present devices and read their properties.
    /// </summary>
    internal static class SetupApi
    {
        internal const int DIGCF_PRESENT = 0x2;
        internal const int DIGCF_ALLCLASSES = 0x4;
        internal const int SPDRP_DEVICEDESC = 0x0;
        internal const int SPDRP_HARDWAREID = 0x1;
        internal const int SPDRP_COMPATIBLEIDS = 0x2;
        internal const int SPDRP_DRIVER = 0x9;
        internal const int SPDRP_FRIENDLYNAME = 0xC;
        internal const int ERROR_NO_MORE_ITEMS = 259;
        internal const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Sequential layout mirrors the native record, and Reserved is pointer sized, so the
        /// struct is 28 bytes on 32-bit and 32 on 64-bit; cbSize must hold that size
        /// (Marshal.SizeOf) before the enumeration call fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(IntPtr classGuid, string enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, out int requiredSize);

        /// <summary>
        /// Sizes are in bytes and, with the Unicode entry point, string data arrives as UTF-16;
        /// SetLastError lets the helper below read the failure code with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, int property, out int propertyRegDataType, byte[] propertyBuffer, int propertyBufferSize, out int requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// A string or multi-string property split at its NULs; empty when the device has none.
        /// </summary>
        internal static string[] GetStringsProperty(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, int property)
        {
            var buffer = new byte[1024];
            // Starts with 1024 bytes; when the property needs more, the call fails with
            // ERROR_INSUFFICIENT_BUFFER and reports requiredSize, e.g. 1500, and the loop retries
            // with exactly that many bytes.
            while (!SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref deviceInfoData, property, out _, buffer, buffer.Length, out var requiredSize))
            {
                // Any other failure ends the loop with an empty array instead of an exception.
                if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
                {
                    return new string[0];
                }

                buffer = new byte[requiredSize];
            }

            // The whole buffer is decoded, so string terminators and unused zero bytes become
            // NULs; RemoveEmptyEntries drops them, turning "A\0B\0\0" into ["A", "B"] and a plain
            // string into one element.
            return Encoding.Unicode.GetString(buffer).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
