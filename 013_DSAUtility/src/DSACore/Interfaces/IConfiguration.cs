using DSACore.WcfModels;

namespace DSACore.Interfaces
{
    /// <summary>
    /// GetVersion returns non-null details or throws.
    /// </summary>
    public interface IConfiguration
    {
        DsaVersionDetails GetVersion();
    }
}
