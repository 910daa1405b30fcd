/*
 * Gathers shared constants and static helpers for the utility: fixed names for files, services,
 * registry paths and command words; build-kind checks routed through a replaceable IBuildKind;
 * registry lookups for the installed bundle version and the .NET release; service start-up with
 * bounded waits; dotted version comparison; and mapping of a culture name to the region segment of
 * help page addresses. The only mutable static state is BuildKind, DsaVersionString and
 * DsaVersion, which callers set. The static constructor gives BuildKind a default before any
 * member runs, so the build checks work without setup. Most helpers report failure through return
 * values and out parameters rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using DSAUtility.Interfaces;
using Microsoft.Win32;

namespace DSAUtility
{
    public static class Common
    {
        public const string LTSB = "LTSB";
        public const string BIOS = "BIOS";
        public const string UNKNOWN_VERSION = "UNKNOWN";

        /// <summary>
        /// Relative folder path with no leading separator, so it can be appended to a base folder
        /// such as ProgramFilesDir.
        /// </summary>
        public const string DSA_INSTALL_DIR = "Intel\\Driver and Support Assistant";
        public const string DSA_TRAY_EXE_FILENAME = "DSATray.exe";
        public const string DSA_SERVICE_HELPER_EXE_FILENAME = "DSAServiceHelper.exe";
        public const string DSA_SERVICE_NAME = "DSAService";
        public const string DSA_UPDATE_SERVICE_NAME = "DSAUpdateService";
        public const string DSA_TRAY_PROCESS_NAME = "DSATray";

        /// <summary>
        /// WCF named-pipe address, so the tray endpoint is reachable only from the local machine.
        /// </summary>
        public const string TRAY_SERVICE_ENDPOINT = @"net.pipe://localhost/dsatray/tray";

        public const string RESOLVE_DOWNLOAD_DIRECTORY_COMMAND = "resolve";
        public const string INSTALL_COMMAND = "install";
        public const string INSTALL_LAUNCH_COMMAND = "installstartup";
        public const string STOP_TRAY_COMMAND = "stoptray";
        public const string START_ON_REBOOT_COMMAND = "restartflag";

        public const int ERROR_EXIT_CODE = -1;

        /// <summary>
        /// These key paths have no hive prefix; the hive is chosen by whoever opens them, and the
        /// two keys below are subkeys of this one.
        /// </summary>
        public const string IDSA_REGISTRY_KEY = "Software\\Intel\\Driver and Support Assistant";
        public const string IDSA_AVAILABLE_UPDATES_KEY = "Software\\Intel\\Driver and Support Assistant\\Available Updates";
        public const string IDSA_SETTINGS_KEY = "Software\\Intel\\Driver and Support Assistant\\Settings";
        public const string IDSA_IMMEDIATE_REBOOT_VALUE = "startOnReboot";
        public const string TRAY_LOG_FILE = "Tray.log";
        public const string SYSTEM_GATHER_FILENAME = "SystemGather.xml";
        public const string SYSTEM_REPORT_HTML_FILENAME = "Detailed-System-Report.html";
        public const string SYSTEM_REPORT_HTML_TEMPLATE_FILENAME = "SystemReportTemplate.html";

        /// <summary>
        /// Regular expressions for Windows hardware ID forms, listed from the most specific
        /// VEN/DEV/SUBSYS/REV form down to VEN/DEV alone, then the VID/PID form and the NTN form.
        /// Each longer VEN pattern also contains the shorter ones, so a string that matches the
        /// first also matches the next two.
        /// </summary>
        public static readonly List<string> IncludedDevicePatterns =
            new List<string>
            {
                @"VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+&SUBSYS_[0-9a-zA-Z]+&REV_[0-9a-zA-Z]+",
                @"VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+&SUBSYS_[0-9a-zA-Z]+",
                @"VEN_[0-9a-zA-Z]+&DEV_[0-9a-zA-Z]+",
                @"VID_[0-9a-zA-Z]+&PID_[0-9a-zA-Z]+",
                @"NTN[0-9a-zA-Z]+"
            };

        /// <summary>
        /// On a 64-bit OS this picks the 32-bit Program Files folder, and on a 32-bit OS the only
        /// Program Files folder, so both cases resolve to the same logical location.
        /// </summary>
        public static readonly string ProgramFilesDir =
           Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);

        /// <summary>
        /// True only when the reported major OS version is exactly 10; any other major version
        /// gives false.
        /// </summary>
        public static bool IsWin10
        {
            get { return Environment.OSVersion.Version.Major == 10; }
        }

        /// <summary>
        /// The getter is private, so outside code can replace the implementation, for example with
        /// a stub, but cannot read it back; the three Is*Build methods are the only way to query
        /// it.
        /// </summary>
        public static IBuildKind BuildKind { private get; set; }
        /// <summary>
        /// Plain settable values with nothing keeping them in step; whoever sets one is responsible
        /// for setting the other to match.
        /// </summary>
        public static string DsaVersionString { get; set; }

        public static Version DsaVersion { get; set; }

        static Common()
        {
            BuildKind = new BuildKind();
        }

        public static string FixSymbols(string input)
        {
            // The null-conditional chain returns null for null input instead of throwing. Only the
            // case spellings listed here are replaced, so "Suite(R) Tool(tm)" becomes "Suite®
            // Tool™".
            return input?
                .Replace(@"(R)", "®")
                .Replace(@"(r)", "®")
                .Replace(@"(TM)", "™")
                .Replace(@"(tm)", "™")
                .Replace(@"(Tm)", "™")
                .Replace(@"(tM)", "™");
        }

        /// <summary>
        /// Appends a revision letter to the raw value. The match is exact and case-sensitive, so
        /// "43" becomes "43 (REV C)" but "3b" becomes "3b (REV D)". A null input gives " (REV D)",
        /// because concatenating null yields an empty string.
        /// </summary>
        public static string TranslateDualBandRevision(string revisionValue)
        {
            // numbers 3B, 43, 48, 50 appear in the revision column of the 802.11 b/g adapters
            if (revisionValue == "3B" || revisionValue == "43" || revisionValue == "48" || revisionValue == "50")
            {
                return revisionValue + " (REV C)";
            }
            return revisionValue + " (REV D)";
        }

        public static bool IsBetaBuild()
        {
            return BuildKind.IsBetaBuild();
        }

        public static bool IsDevBuild()
        {
            return BuildKind.IsDevBuild();
        }

        public static bool IsProdBuild()
        {
            return BuildKind.IsProdBuild();
        }

        /// <summary>
        /// Returns null when the bundle is not found, when the uninstall key cannot be opened, or
        /// when an exception occurs; in the exception case it is also handed back through the out
        /// parameter, so callers can tell "not installed" from "lookup failed".
        /// </summary>
        public static string GetInstalledDsaVersion(out Exception exception)
        {
            exception = null;
            string returnVersion = null; // Default to null to indicate that DSA is not installed.

            try
            {
                RegistryController regController = RegistryController.GetInstance();
                string uninstallKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                using (RegistryKey uninstallKey = regController.GetRegistryKey(RegistryHive.LocalMachine, uninstallKeyPath, true, false))
                {
                    if (uninstallKey == null)
                    {
                        return null;
                    }

                    string[] subKeys = uninstallKey.GetSubKeyNames();
                    // Walks every uninstall entry in registry order and stops at the first one
                    // whose BundleUpgradeCode list starts with the fixed code. Only the first
                    // element of the multi-string value is compared, and the comparison is exact,
                    // including case.
                    foreach (string subKeyName in subKeys)
                    {
                        string subKeyPath = uninstallKeyPath + "\\" + subKeyName;
                        using (RegistryKey subKey = regController.GetRegistryKey(RegistryHive.LocalMachine, subKeyPath, true, false))
                        {
                            if (subKey == null)
                            {
                                // Subkeys that cannot be opened are skipped, so one unreadable
                                // entry does not stop the scan.
                                continue;
                            }
                            string[] bundleUpgradeCodeValues = regController.GetMultiStringValue(subKey, "BundleUpgradeCode");
                            if (bundleUpgradeCodeValues != null && bundleUpgradeCodeValues.Length > 0 && bundleUpgradeCodeValues[0] == "{E220B4DB-8AE5-49E2-90EA-BF47D7E813D0}")
                            {
                                // Returns as soon as a match is found, even if BundleVersion is
                                // missing, so a later entry carrying the same code is never looked
                                // at.
                                returnVersion = regController.GetStringValue(subKey, "BundleVersion");
                                return returnVersion;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            return returnVersion;
        }

        /// <summary>
        /// Seconds allowed for each separate WaitForStatus call, not for the whole start sequence.
        /// </summary>
        private const int SERVICE_STATE_CHANGE_WAIT_TIME = 5;

        /// <summary>
        /// Brings the service to Running from whatever state it is in and returns true on success.
        /// Running, and any status not listed, needs no action and returns true at once. The
        /// pending-pause and pending-stop cases wait twice, so they can take up to 10 seconds
        /// before failing. A missing service or a lack of rights ends up in the general catch with
        /// the exception text in errorMessage.
        /// </summary>
        public static bool StartService(string serviceName, out string errorMessage)
        {
            errorMessage = null;

            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Stopped:
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                            break;
                        case ServiceControllerStatus.Paused:
                            service.Continue();
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                            break;
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.ContinuePending:
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                            break;
                        // A service cannot be continued while a pause is still pending, so the
                        // code waits for Paused first.
                        case ServiceControllerStatus.PausePending:
                            service.WaitForStatus(ServiceControllerStatus.Paused, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                            service.Continue();
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                            break;
                        // Start throws while a stop is pending, so the code waits for Stopped
                        // before starting again.
                        case ServiceControllerStatus.StopPending:
                            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_STATE_CHANGE_WAIT_TIME));
                            break;
                    }
                }
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                errorMessage = string.Format("Failed to start {0} within {1} seconds", serviceName, SERVICE_STATE_CHANGE_WAIT_TIME);
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Failed to start {0}: {1}", serviceName, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// If the release value is null, the lifted comparison is false, so a missing registry
        /// value counts as not installed.
        /// </summary>
        public static bool IsRequiredDotNetVersionInstalled()
        {
            return GetDotNetRelease() >= 394802; // Check for version 4.6.2 (394802)
        }

        /// <summary>
        /// True only for release values from 394802 up to but not including 460798; null also gives
        /// false.
        /// </summary>
        public static bool IsDotNet462Installed()
        {
            int? release = GetDotNetRelease();
            return release >= 394802 && release < 460798;
        }

        /// <summary>
        /// Returns a negative, zero or positive value, like CompareTo. It returns -1 when the
        /// installed string is null. A null update string makes Split throw; the catch logs the
        /// error and -1 is returned, because compareResult is set to 0 only after both splits
        /// succeed.
        /// </summary>
        public static int CompareVersions(string installedVersionString, string updateVersionString)
        {
            DsaUtility.Logging.TraceInformation("installedVersionString: " + installedVersionString + ", updateVersionString: " + updateVersionString, typeof(Common), "", "CompareVersions");
            int compareResult = -1;

            if (installedVersionString == null)
            {
                DsaUtility.Logging.TraceInformation(string.Format("{0}", compareResult), typeof(Common), "", "CompareVersions");
                return compareResult;
            }

            // This length check will process things like 1.2 vs 1.2.3 where we want 1.2.0 vs 1.2.3, etc.
            try
            {
                string[] installedVersionComponents = installedVersionString.Split(new char[] { '.' });
                string[] updateVersionComponents = updateVersionString.Split(new char[] { '.' });

                // The shorter list is padded with "0" components so both have the same length. For
                // example, "1.2" against "1.2.3" becomes "1.2.0" against "1.2.3": the first two
                // components are equal, then 0 against 3 gives -1.
                if (updateVersionComponents.Length > installedVersionComponents.Length)
                {
                    int origSize = installedVersionComponents.Length;
                    Array.Resize(ref installedVersionComponents, updateVersionComponents.Length);
                    for (int i = origSize; i < installedVersionComponents.Length; i++)
                    {
                        installedVersionComponents[i] = "0";
                    }
                }
                else if (installedVersionComponents.Length > updateVersionComponents.Length)
                {
                    int origSize = updateVersionComponents.Length;
                    Array.Resize(ref updateVersionComponents, installedVersionComponents.Length);
                    for (int i = origSize; i < updateVersionComponents.Length; i++)
                    {
                        updateVersionComponents[i] = "0";
                    }
                }

                compareResult = 0;
                int index = 0;
                bool useStringComparison = false;
                while (compareResult == 0 && index < installedVersionComponents.Length)
                {
                    string installedVersionComponent = installedVersionComponents[index];
                    string updateVersionComponent = updateVersionComponents[index];
                    int installedVersionComponentInt;
                    int updateVersionComponentInt;

                    // Components are compared as integers, so "1.10" against "1.9" gives 1 (10 >
                    // 9) rather than the string order. A component that is not an integer, or is
                    // too large for int, fails TryParse.
                    if (int.TryParse(installedVersionComponent, out installedVersionComponentInt)
                        && int.TryParse(updateVersionComponent, out updateVersionComponentInt))
                    {
                        compareResult = installedVersionComponentInt.CompareTo(updateVersionComponentInt);
                    }
                    else
                    {
                        // One component that is not an integer switches the whole comparison to
                        // the original, unpadded strings, so earlier numeric results are thrown
                        // away. "1.2a" against "1.2b" is decided by ordinal string order.
                        useStringComparison = true;
                        break;
                    }
                    index++;
                }

                if (useStringComparison)
                {
                    // The ordinal result can be any negative or positive number, not just -1 or 1,
                    // so callers should test only its sign.
                    compareResult = String.Compare(installedVersionString, updateVersionString, StringComparison.Ordinal);
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed comparison", ex, typeof(Common), "", "CompareVersions");
            }

            DsaUtility.Logging.TraceInformation(string.Format("{0}", compareResult), typeof(Common), "", "CompareVersions");
            return compareResult;
        }

        /// <summary>
        /// Array form of CompareVersions, with the same zero-padding and the same sign-style
        /// result. It returns -1 when the installed array is empty, and 1 when only the update
        /// array is empty. A null argument makes the LINQ call or the Length access throw; the
        /// catch logs it and -1 is returned.
        /// </summary>
        public static int CompareVersionsViaArray(int[] installedVersionComponents, int[] updateVersionComponents)
        {
            // This length check will process things like 1.2 vs 1.2.3 where we want 1.2.0 vs 1.2.3, etc.
            int compareResult = -1;

            try
            {
                // Check to see if array is empty/default than return -1
                if (installedVersionComponents.SequenceEqual(new int[] { }))
                {
                    return compareResult;
                }

                // Pass version if arrays are invalid
                if (installedVersionComponents.Length == 0 && updateVersionComponents.Length == 0)
                {
                    DsaUtility.Logging.TraceWarning("UpdateVersion and InstalledVersion are not valid, installedVersionComponents and updateVersionComponents are empty", typeof(Common), "", "CompareVersionsViaArray");
                    return compareResult;
                }
                if (installedVersionComponents.Length == 0)
                {
                    DsaUtility.Logging.TraceWarning("InstalledVersion is not valid, installedVersionComponents is empty", typeof(Common), "", "CompareVersionsViaArray");

                    return compareResult;
                }
                if (updateVersionComponents.Length == 0)
                {
                    DsaUtility.Logging.TraceWarning("UpdateVersion is not valid, updateVersionComponents is empty", typeof(Common), "", "CompareVersionsViaArray");
                    return 1;
                }

                // Array.Resize puts a new array into the local parameter only, so the caller's
                // arrays are left unchanged. For example, [1,2] against [1,2,0] is compared as
                // [1,2,0] against [1,2,0] and gives 0.
                if (installedVersionComponents.Length < updateVersionComponents.Length)
                {
                    int origSize = installedVersionComponents.Length;
                    Array.Resize(ref installedVersionComponents, updateVersionComponents.Length);
                    for (int i = origSize; i < installedVersionComponents.Length; i++)
                    {
                        installedVersionComponents[i] = 0;
                    }
                }
                else if (updateVersionComponents.Length < installedVersionComponents.Length)
                {
                    int origSize = updateVersionComponents.Length;
                    Array.Resize(ref updateVersionComponents, installedVersionComponents.Length);
                    for (int i = origSize; i < updateVersionComponents.Length; i++)
                    {
                        updateVersionComponents[i] = 0;
                    }
                }

                compareResult = 0;
                int index = 0;
                // Stops at the first unequal component, so [2,0] against [1,9] gives 1 from the
                // first position alone.
                while (compareResult == 0 && index < installedVersionComponents.Length)
                {
                    int installedVersionComponent = installedVersionComponents[index];
                    int updateVersionComponent = updateVersionComponents[index];

                    compareResult = installedVersionComponent.CompareTo(updateVersionComponent);
                    index++;
                }

            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, typeof(Common), "", "CompareVersionsViaArray");
            }

            return compareResult;
        }

        /// <summary>
        /// Maps an exact CultureInfo.Name to the region/language path segment used in the help page
        /// addresses. The default comparer is case-sensitive, and there is no fallback from a
        /// specific culture to its parent language. Names not listed, such as "en-US" or "en", find
        /// no entry, so the Get*Url methods return false for them.
        /// </summary>
        private static readonly Dictionary<string, string> _cultureToAemDictionary = new Dictionary<string, string>
        {
            {"de", "de/de"},
            {"de-AT", "de/de"},
            {"de-DE", "de/de"},
            {"de-LI", "de/de"},
            {"de-LU", "de/de"},
            {"de-CH", "de/de"},
            {"en-FM", "xa/en"},
            {"en-GU", "xa/en"},
            {"en-HK", "xa/en"},
            {"en-ID", "xa/en"},
            {"en-MP", "xa/en"},
            {"en-MY", "xa/en"},
            {"en-NR", "xa/en"},
            {"en-NU", "xa/en"},
            {"en-PG", "xa/en"},
            {"en-PH", "xa/en"},
            {"en-PN", "xa/en"},
            {"en-SB", "xa/en"},
            {"en-SG", "xa/en"},
            {"en-TO", "xa/en"},
            {"en-TV", "xa/en"},
            {"en-VU", "xa/en"},
            {"en-WS", "xa/en"},
            {"en-VA", "ca/en"},
            {"en-GB", "uk/en"},
            {"en-IN", "in/en"},
            {"en-PK", "in/en"},
            {"en-AU", "au/en"},
            {"en-NZ", "au/en"},
            {"es", "es/es" },
            {"es-AR", "xl/es"},
            {"es-BO", "xl/es"},
            {"es-CL", "xl/es"},
            {"es-CO", "xl/es"},
            {"es-CR", "xl/es"},
            {"es-DO", "xl/es"},
            {"es-EC", "xl/es"},
            {"es-SV", "xl/es"},
            {"es-GT", "xl/es"},
            {"es-HN", "xl/es"},
            {"es-MX", "xl/es"},
            {"es-NI", "xl/es"},
            {"es-PA", "xl/es"},
            {"es-PY", "xl/es"},
            {"es-PE", "xl/es"},
            {"es-PR", "xl/es"},
            {"es-ES", "es/es"},
            {"es-UY", "xl/es"},
            {"es-VE", "xl/es"},
            {"fr", "fr/fr" },
            {"fr-BE", "fr/fr"},
            {"fr-CA", "ca/fr"},
            {"fr-FR", "fr/fr"},
            {"fr-LU", "fr/fr"},
            {"fr-MC", "fr/fr"},
            {"fr-CH", "fr/fr"},
            {"id", "id/id" },
            {"id-ID", "id/id"},
            {"it", "it/it" },
            {"it-IT", "it/it"},
            {"it-CH", "it/it"},
            {"ja", "jp/ja" },
            {"ja-JP", "jp/ja"},
            {"ko-KP", "kr/ko"},
            {"ko-KR", "kr/ko"},
            {"pl", "pl/pl" },
            {"pl-PL", "pl/pl"},
            {"pt", "br/pt" },
            {"pt-BR", "br/pt"},
            {"pt-PT", "br/pt"},
            {"ru", "ru/ru" },
            {"ru-RU", "ru/ru"},
            {"ru-BY", "ru/ru"},
            {"ru-KG", "ru/ru"},
            {"ru-KZ", "ru/ru"},
            {"ru-MD", "ru/ru"},
            {"ru-UA", "ru/ru"},
            {"th", "th/th" },
            {"th-TH", "th/th"},
            {"tr", "tr/tr" },
            {"tr-CY", "tr/tr"},
            {"tr-TR", "tr/tr"},
            {"vi", "vn/vi" },
            {"vi-VN", "vn/vi"},
            {"zh-CHS", "cn/zh"},
            {"zh-CHT", "cn/zh"},
            {"zh-CN", "cn/zh"},
            {"zh-Hans", "cn/zh"},
            {"zh-Hans-HK", "cn/zh"},
            {"zh-Hans-MO", "cn/zh"},
            {"zh-Hant", "cn/zh"},
            {"zh-HK", "cn/zh"},
            {"zh-MO", "cn/zh"},
            {"zh-SG", "cn/zh"},
            {"zh-TW", "tw/zh"},
        };

        /// <summary>
        /// Each address template holds a {cultureRegion} placeholder, which the Get*Url methods
        /// replace with the mapped segment.
        /// </summary>
        private const string DSA_URL = "https://www.intel.com/content/www/{cultureRegion}/support/intel-driver-support-assistant.html";

        private const string DSA_URL_BETA = "https://www.intel.com/content/www/{cultureRegion}/support/intel-driver-support-assistant-beta.html";

        private const string FAQ_URL = "https://www.intel.com/content/www/{cultureRegion}/support/topics/idsa-faq.html";

        private const string SUPPORT_URL = "https://www.intel.com/content/www/{cultureRegion}/support.html";

        private const string ICIP_URL = "https://www.intel.com/content/www/{cultureRegion}/support/topics/idsa-cip.html";

        /// <summary>
        /// Chooses the production or beta page template from isProdBuild and fills in the region
        /// segment. For culture "de-AT" the placeholder becomes "de/de". It returns false with a
        /// null url when the culture is null or not in the table.
        /// </summary>
        public static bool GetDsaUrl(CultureInfo culture, bool isProdBuild, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                var baseUrl = isProdBuild ? DSA_URL : DSA_URL_BETA;
                url = baseUrl.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }

            url = null;
            return false;
        }

        /// <summary>
        /// Same lookup and placeholder substitution as GetDsaUrl, but with a single template and no
        /// build-kind choice.
        /// </summary>
        public static bool GetFaqUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                url = FAQ_URL.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }

            url = null;
            return false;
        }

        /// <summary>
        /// Fills the support-page template with the same culture lookup; unmapped or null cultures
        /// give false and a null url.
        /// </summary>
        public static bool GetSupportUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                url = SUPPORT_URL.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }
            url = null;
            return false;
        }

        /// <summary>
        /// Fills the ICIP template the same way as the other page helpers, with false and a null
        /// url for unknown cultures.
        /// </summary>
        public static bool GetIcipUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                url = ICIP_URL.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }
            url = null;
            return false;
        }

        /// <summary>
        /// Reads the Release value from the .NET Framework 4 Client setup key under HKLM. The two
        /// version checks above treat any null result as below every threshold. This method has no
        /// exception handling, so a registry failure reaches those callers.
        /// </summary>
        private static int? GetDotNetRelease()
        {
            RegistryKey registryKey = DsaUtility.Registry.GetRegistryKey(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Net Framework Setup\\NDP\\v4\\Client", false, false);
            return DsaUtility.Registry.GetIntValue(registryKey, "Release");
        }
    }
}
