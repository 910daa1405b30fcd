/*
 * Registry subkey paths; the consent subkey is composed from the base path once, at type
 * initialization.
 */
namespace Intel.DCA.Config
{
    public class RegistryBase
    {
        public static string DEFAULT_SUR_REGISTRY = @"SOFTWARE\Intel\SUR";
        public static string CONSENT_REGISTRY = DEFAULT_SUR_REGISTRY + @"\ICIP";
        public static string CONSENT_REGISTRY_KEY_NAME = @"Consent";

    }
}
