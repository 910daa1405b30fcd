/*
 * Turns a detection type and its query into a version string. Registry lookups go through the
 * shared RegistryController, file lookups read the file's version resource, and a service is first
 * resolved to its program path in the registry, then read as a file. GetVersion catches and logs
 * any exception, so callers only ever tell a version string from null.
 */
using System;
using System.Diagnostics;
using System.IO;
using DSADownloadCenter;
using DSAUtility;
using Microsoft.Win32;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// Finds the installed version of a manifest component from its VersionDetectionQuery. Null
    /// means not installed (or not found).
    /// Registry: a full registry path to a value ("HKEY_LOCAL_MACHINE\SOFTWARE\...\Version").
    /// RegistryValue: an install GUID; the DisplayVersion of its uninstall entry.
    /// FileVersion, OtherFile: a file path (environment variables are expanded); its file version.
    /// Service: a service name; the file version of its program.
    /// </summary>
    public class VersionDetectionController : LoggingBaseClass
    {
        /// <summary>
        /// A RegistryValue query is appended to this, so the query is the subkey name of one
        /// uninstall entry in the machine hive.
        /// </summary>
        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string SERVICES_KEY = @"SYSTEM\CurrentControlSet\Services\";

        /// <summary>
        /// A single shared instance; the members shown keep no state between calls, so GetVersion
        /// works on its arguments alone.
        /// </summary>
        private static readonly VersionDetectionController _instance = new VersionDetectionController();

        public static VersionDetectionController GetInstance()
        {
            return _instance;
        }

        public string GetVersion(ManifestTypes.DetectionType detectionType, string query)
        {
            TraceMethodStart($"detectionType: {detectionType}, query: {query}");
            string version = null;
            try
            {
                // A blank query, or a detection type not listed below, leaves the switch untouched
                // and the result null.
                if (!string.IsNullOrWhiteSpace(query))
                {
                    switch (detectionType)
                    {
                        case ManifestTypes.DetectionType.Registry:
                            // A null result from splitting the path is reported as no version, not
                            // as an error.
                            var registryQuery = RegistryController.GetInstance().SplitRegistryPath(query);
                            version = registryQuery == null ? null : GetRegistryString(registryQuery.Hive, registryQuery.Key, registryQuery.ValueName);
                            break;
                        case ManifestTypes.DetectionType.RegistryValue:
                            version = GetRegistryString(RegistryHive.LocalMachine, UNINSTALL_KEY + query, "DisplayVersion");
                            break;
                        case ManifestTypes.DetectionType.FileVersion:
                        case ManifestTypes.DetectionType.OtherFile:
                            version = GetFileVersion(query);
                            break;
                        case ManifestTypes.DetectionType.Service:
                            // ImagePath may be padded and quoted, e.g. " "%SystemRoot%\x.exe" "
                            // becomes %SystemRoot%\x.exe after trimming spaces and then quotes,
                            // and GetFileVersion expands the variable.
                            var imagePath = GetRegistryString(RegistryHive.LocalMachine, SERVICES_KEY + query, "ImagePath");
                            version = imagePath == null ? null : GetFileVersion(imagePath.Trim().Trim('"'));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable key or file, is logged and turned into null,
                // so the caller never sees an exception from detection.
                DsaUtility.Logging.TraceError($"Failed to detect version by {detectionType} {query}", ex, GetType());
                version = null;
            }

            TraceMethodEnd(version ?? "null");
            return version;
        }

        private static string GetRegistryString(RegistryHive hive, string key, string valueName)
        {
            // The key is disposed after the read; a missing key or value gives null through the
            // null-conditional chain, and a non-string value is returned as its ToString text.
            using (var registryKey = RegistryController.GetInstance().GetRegistryKey(hive, key))
            {
                return registryKey?.GetValue(valueName)?.ToString();
            }
        }

        private static string GetFileVersion(string path)
        {
            // Variables such as %ProgramFiles% are expanded before the existence check; a missing
            // file gives null, and FileVersion is also null when the file has no version resource.
            var file = Environment.ExpandEnvironmentVariables(path);
            return File.Exists(file) ? FileVersionInfo.GetVersionInfo(file).FileVersion : null;
        }
    }
}
