using System.Collections.Generic;
using System.ServiceModel;
using DSACore;
using DSACore.Models;

namespace DSACommunicationService
{
	/// <summary>
	/// IDetectionFlow encapsulates all logic related to driver detection and
	/// OS selection dialog.
	/// </summary>
	[ServiceContract]
	public interface IDetectionFlow
	{
		/// <summary>
		/// Performs driver detection
		/// </summary>
		/// <param name="languageSetting">User's selected language</param>
		/// <returns>Result of the detection</returns>
		[OperationContract]
		AutoDetectResult AutoDetectDrivers(UserLanguage languageSetting);

		/// <summary>
		/// Retrieves the list of operating systems available for the motherboard
		/// </summary>
		/// <param name="motherboardId">The ID of the motherboard</param>
		/// <returns>List of operating systems available for the motherboard</returns>
		[OperationContract]
		List<DownloadCenterOperatingSystem> GetOperatingSystemsForMotherboard(int motherboardId);

		/// <summary>
		/// A list of available intel system updates for a specific operating system
		/// </summary>
		/// <param name="motherboardId">Motherboard identifier</param>
		/// <param name="osId">Operating system identifier</param>
		/// <param name="languageSetting">Application's language setting</param>
		/// <returns>List of available intel system updates for operating system</returns>
		[OperationContract]
		List<AvailableUpdate> GetIntelSystemUpdates(int motherboardId, int osId, UserLanguage languageSetting);
	}
}
