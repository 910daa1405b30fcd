/*
 * Holds two boolean flags and an installed version string as plain settable properties, with no
 * logic of its own.
 */
namespace DSARestService.ClientModels
{
    internal class SelfUpdateResult
    {
        public SelfUpdateResult()
        {
        }

        public bool IsLatest { get; set; }

        public bool ForceUpdate { get; set; }

        public string InstalledVersion { get; set; }
    }
}
