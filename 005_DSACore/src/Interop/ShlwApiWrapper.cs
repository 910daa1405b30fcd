using System;
using System.Runtime.InteropServices;
using DSAUtility;
using Microsoft.Win32;

namespace DSACore.Interop
{
    /// <summary>
    /// The values of shlwapi's IsOS that DSA asks for.
    /// </summary>
    public enum OsComparison
    {
        OsServer = 29
    }

    /// <summary>
    /// shlwapi!IsOS. Where shlwapi.dll does not exist (not Windows), OsServer is read from the
    /// ProductType that Windows keeps under HKLM\SYSTEM\CurrentControlSet\Control\ProductOptions
    /// ("WinNT" is a workstation, "ServerNT" and "LanmanNT" are servers).
    /// </summary>
    public static class ShlwApiWrapper
    {
        private const string PRODUCT_OPTIONS_KEY = @"SYSTEM\CurrentControlSet\Control\ProductOptions";

        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        private static extern bool NativeIsOS(int os);

        public static bool IsOS(OsComparison os)
        {
            try
            {
                return NativeIsOS((int)os);
            }
            catch (DllNotFoundException)
            {
                var productType = RegistryController.GetInstance().GetStringValue(RegistryHive.LocalMachine, PRODUCT_OPTIONS_KEY, "ProductType");
                return productType != null && !productType.Equals("WinNT", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
