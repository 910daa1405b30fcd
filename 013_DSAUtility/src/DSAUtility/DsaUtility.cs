/*
 * Static access point whose properties hold the instances returned by each controller's
 * GetInstance, fetched when this class is first used.
 */
namespace DSAUtility
{
  public static class DsaUtility
  {
    public static RegistryController Registry { get; } = RegistryController.GetInstance();
    public static DownloadController Download { get; } = DownloadController.GetInstance();
    public static LoggingController Logging { get; } = LoggingController.GetInstance();
    public static LocalizationController Localization { get; } = LocalizationController.GetInstance();
  }
}
