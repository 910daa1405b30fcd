/*
 * Treats a component hardware id containing '*' or '?' as a wildcard pattern. It turns that
 * pattern into an anchored, case-insensitive regular expression and tests whether any of a
 * device's hardware ids match it. Each of the three methods throws ArgumentNullException on a null
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DSACore.Controllers.Network
{
    public class DownloadCenterRecordHelper
    {
        public static bool IsComponentHardwareIdRegex(string componentHardwareId)
        {
            if (componentHardwareId == null)
            {
                throw new ArgumentNullException(nameof(componentHardwareId));
            }
            
            // Only these two characters count, so an id holding other regex characters is not seen
            // as a pattern.
            return componentHardwareId.Contains("*") || componentHardwareId.Contains("?");
        }

        public static bool IsHardwareIdRegexMatch(IEnumerable<string> hardwareIds, string hardwareIdRegex)
        {
            if (hardwareIds == null)
            {
                throw new ArgumentNullException(nameof(hardwareIds));
            }

            if (hardwareIdRegex == null)
            {
                throw new ArgumentNullException(nameof(hardwareIdRegex));
            }

            // A new Regex is built on each call, and IgnoreCase lets "pci\ven_1*" match
            // "PCI\VEN_1234".
            var regex = new Regex(CreateRegexFromComponentHardwareId(hardwareIdRegex), RegexOptions.IgnoreCase);
            // An empty hardwareIds sequence gives false.
            return hardwareIds.Any(hardwareId => regex.IsMatch(hardwareId));
        }

        /// <summary>
        /// Only '*' and '?' are translated and '\' is matched literally; other regex syntax such as
        /// "[0-9A-F]" stays, and the pattern is anchored, so "PCI\VEN_1*" matches only ids that start
        /// with "PCI\VEN_1".
        /// </summary>
        public static string CreateRegexFromComponentHardwareId(string componentHardwareId)
        {
            if (componentHardwareId == null)
            {
                throw new ArgumentNullException(nameof(componentHardwareId));
            }
            
            return "^" + componentHardwareId.Replace(@"\", @"\\").Replace("*", ".*").Replace("?", ".") + "$";
        }
    }
}
