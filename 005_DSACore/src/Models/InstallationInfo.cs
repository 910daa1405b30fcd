/*
 * Carries one install's outcome: a success flag, a result text, and the WMI version read before
 * and after.
 */
namespace DSACore.Models
{
    internal class InstallationInfo
    {
        public bool IsInstallSuccessful { get; set; }
        public string InstallResult { get; set; }
        public string WmiVersionBeforeInstall { get; set; }
        public string WmiVersionAfterInstall { get; set; }
    }
}
