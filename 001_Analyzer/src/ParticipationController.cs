using Microsoft.Win32;
using Intel.DCA.Config;

namespace Analyzer
{
    /// <summary>
    /// The engine's consent gate: the user takes part once the consent tool (DCAConsent) has set
    /// Consent to 1 under HKLM\SOFTWARE\Intel\SUR\ICIP.
    /// </summary>
    internal class ParticipationController
    {
        internal bool IsEnrolled()
        {
            // The consent tool writes the 64-bit view, so it is read from there.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey icip = hklm.OpenSubKey(RegistryBase.CONSENT_REGISTRY))
            {
                return icip != null && 1.Equals(icip.GetValue(RegistryBase.CONSENT_REGISTRY_KEY_NAME));
            }
        }
    }
}
