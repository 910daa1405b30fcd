using DSACore.Controllers;
using DSACore.Controllers.Computer;
using DSACore.Interfaces;
using DSAUtility;

namespace DSACore
{
	/// <summary>
	/// Provides access to every static global object (Access to static classes, to save you're typing out all those "using SomeNamespace;") for the DSA.
	/// </summary>
	public static class DsaApp
	{
		/// <summary>
		/// Static initializers run in this textual order the first time DsaApp is touched. A
		/// controller whose GetInstance reads another DsaApp member declared below it may see null.
		/// </summary>
		public static DownloadController Download { get; } = DownloadController.GetInstance();
		public static DsaVersionController DsaVersion { get; } = DsaVersionController.GetInstance();
		public static SoftwareDetectionController SoftwareDetection { get; } = SoftwareDetectionController.GetInstance();
		public static VersionDetectionController VersionDetection { get; } = VersionDetectionController.GetInstance();
		/// <summary>
		/// Settings is a new SettingsController created here, not obtained from a GetInstance call.
		/// Every reader shares this one object through DsaApp.
		/// </summary>
		public static ISettings Settings { get; } = new SettingsController();
		public static AutoCheckScanController AutoCheckScan { get; } = AutoCheckScanController.GetInstance();
		public static ServiceHelperController ServiceHelper { get; } = ServiceHelperController.GetInstance();
		public static Helpers.DownloadCenterHelper DownloadCenterHelper { get; } = Helpers.DownloadCenterHelper.GetInstance();
		public static RegistryController Registry { get; } = RegistryController.GetInstance();
	}
}
