/*
 * Stores a caller-supplied string as the startOnReboot registry value for the current user.
 */
using Microsoft.Win32;
using DSAUtility;

namespace DSAServiceHelper
{
    class StartOnReboot
    {
        internal static void SetStartOnRebootRegistryKey(string valueData)
        {
            RegistryHive hive = RegistryHive.CurrentUser;
            string subKey = @"Software\Intel\Intel Driver Update Utility";
            string key = "startOnReboot";
            // Delegates the write to the RegistryController object returned by GetInstance.
            RegistryController.GetInstance().SetStringValue(hive, subKey, key, valueData);
        }
    }
}
