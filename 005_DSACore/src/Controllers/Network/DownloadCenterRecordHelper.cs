using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DSACore.Controllers.Network
{
    /// <summary>
    /// Matches hardware ids against component ids that use '*' and '?' wildcards.
    /// </summary>
    public class DownloadCenterRecordHelper
    {
        public static bool IsComponentHardwareIdRegex(string componentHardwareId)
        {
            if (componentHardwareId == null)
            {
                throw new ArgumentNullException(nameof(componentHardwareId));
            }
            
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

            var regex = new Regex(CreateRegexFromComponentHardwareId(hardwareIdRegex), RegexOptions.IgnoreCase);
            return hardwareIds.Any(hardwareId => regex.IsMatch(hardwareId));
        }

        /// <summary>
        /// Only '*' and '?' are translated. Other regex characters such as '.' or '\' stay as regex
        /// syntax, and the pattern is not anchored, so "PCI\VEN_1*" also matches inside longer ids.
        /// </summary>
        public static string CreateRegexFromComponentHardwareId(string componentHardwareId)
        {
            if (componentHardwareId == null)
            {
                throw new ArgumentNullException(nameof(componentHardwareId));
            }
            
            return componentHardwareId.Replace("*", ".*").Replace("?", ".");
        }
    }
}
