/*
 * Reads the command stored as the default value of a fixed class key's Shell\Open\Command under
 * HKEY_CLASSES_ROOT, and treats a non-blank result as meaning the tool is available.
 */
using DSAUtility;
using Microsoft.Win32;
using System;

namespace DSATray
{
    public class RegistryHelper : LoggingBaseClass
    {
        public static bool IsDcaAvailable()
        {
            // A null path from a missing key or a logged error counts as unavailable, as do empty
            // and whitespace-only values.
            return !String.IsNullOrWhiteSpace(DcaExecutablePath());
        }
        public static string DcaExecutablePath()
        {
            String absPath = null;

            try
            {
                // The view follows the OS bitness, so a 32-bit process on 64-bit Windows still
                // reads the 64-bit view.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, (Environment.Is64BitOperatingSystem) ? RegistryView.Registry64 : RegistryView.Registry32).OpenSubKey("CLSID\\{FF0BBA15-4D9C-4C29-BBD9-1B8F3C65B85E}\\Shell\\Open\\Command"))
                {
                    if (key != null)
                    {
                        absPath = key?.GetValue(null)?.ToString();
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is logged, not rethrown, and absPath stays null.
                DsaUtility.Logging.TraceError(exc, typeof(RegistryHelper));
            }

            return absPath;
        }
    }
}
