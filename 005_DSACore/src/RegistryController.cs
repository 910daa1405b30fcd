/*
 * Provides one shared instance, created in the static constructor, for reading and writing the
 * Windows registry. Each public call turns a hive into a base key through OpenBaseKey, which opens
 * it once and caches it in BaseKeys. It then opens the requested subkey for that call only.
 * GetRegistryKey is the one method that returns its open subkey instead of disposing it. A missing
 * subkey or value gives null or false.
 */
using System;
using System.Collections.Generic;
using DSAUtility;
using Microsoft.Win32;

namespace DSACore
{
    public class RegistryController : LoggingBaseClass
    {
        public const string DotNetFrameworkVersionsSubKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
        public const string InternetBrowsersSubKey = @"SOFTWARE\Clients\StartMenuInternet\";
        public const string InternetExplorerSubKeyValue = @"Internet Explorer";
        public const string InternetExplorerVersionSubKey = @"SOFTWARE\Microsoft\Internet Explorer";

        /// <summary>
        /// base RegistryKeys accessed from controller singleton
        /// </summary>
        private Dictionary<RegistryHive, RegistryKey> BaseKeys { get; }

        private static readonly RegistryController _instance;

        static RegistryController()
        {
            _instance = new RegistryController();
        }

        public static RegistryController GetInstance()
        {
            return _instance;
        }

        public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
        {
            // Opens the subkey writable. If the subkey is missing, nothing is written, because it
            // is not created.
            using (var subKey = OpenBaseKey(hive)?.OpenSubKey(subkey, true))
            {
                subKey?.SetValue(valueName, valueData);
            }
        }

        public string GetStringValue(RegistryHive hive, string subkey, string valueName)
        {
            string value;
            using (var subKey = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                // The stored data must be a string, or the cast throws.
                value = subKey?.GetValue(valueName) != null ? (string) subKey.GetValue(valueName) : null;
            }
            return value;
        }

        public RegistryKey GetRegistryKey(RegistryHive hive, string subkey)
        {
            // The caller owns the returned key and must dispose it. It is null when the subkey
            // does not exist.
            return OpenBaseKey(hive)?.OpenSubKey(subkey);
        }

        public bool DoesValueExist(RegistryHive hive, string subkey, string valueName)
        {
            bool doesExist;
            using (RegistryKey subKey = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                doesExist = subKey?.GetValue(valueName) != null;
            }
            return doesExist;
        }

        private RegistryController()
        {
            BaseKeys = new Dictionary<RegistryHive, RegistryKey>();
        }

        private RegistryKey OpenBaseKey(RegistryHive hive = RegistryHive.LocalMachine)
        {
            // Cached base keys stay open for the life of the process and are never disposed.
            if (BaseKeys.ContainsKey(hive))
            {
                return BaseKeys[hive];
            }
            RegistryKey baseKey = null;
            // Picking the view from the OS bitness lets a 32-bit process on 64-bit Windows read
            // native keys rather than the redirected ones.
            if (Environment.Is64BitOperatingSystem)
            {
                baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            }
            else
            {
                baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            }
            BaseKeys.Add(hive, baseKey);
            return baseKey;
        }
    }
}
