/*
 * Static access point that hands out the shared version controller and the single
 * RegistryController instance.
 */
using DSACore.Controllers;
using DSAUtility;

namespace DSACore
{
  public static class DsaApp
  {
    public static DsaVersionController DsaVersion { get; } = DsaVersionController.GetInstance();
    public static RegistryController Registry { get; } = RegistryController.GetInstance();
  }
}
