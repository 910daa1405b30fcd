using System.Collections.Generic;
using System.ServiceModel;
using DSACore.Models;

namespace DSACommunicationService
{
	/// <summary>
	/// IInstallFlow encapsulates all logic related to installing drivers
	/// and providing information about drivers queued to be installed
	/// </summary>
	[ServiceContract]
	public interface IInstallFlow
	{
		/// <summary>
		/// Sets the driver IDs queued for installation; InstallDrivers and GetInstallProgress refer
		/// to drivers by these string IDs.
		/// </summary>
		[OperationContract]
		void SetDriversToInstall(List<string> driverIds);

		/// <summary>
		/// Rebuilds the install queue for this motherboard and OS from earlier downloads, matched
		/// against availableUpdates.
		/// </summary>
		[OperationContract]
		List<AvailableUpdate> LoadInstallQueueFromDownloadHistory(int motherboardId, List<AvailableUpdate> availableUpdates, int currentOsId);

		[OperationContract]
		void InstallDrivers(List<string> installs);

		[OperationContract]
		void CancelInstall(string installId);

		/// <summary>
		/// Keyed by install ID, the same IDs that CancelInstall accepts.
		/// </summary>
		[OperationContract]
		Dictionary<string, InstallProgress> GetInstallProgress();

		[OperationContract]
		void ResetInstall();

		/// <summary>
		/// Given the downloadCenterRecordId, find the available update
		/// </summary>
		/// <param name="downloadCenterRecordId">Id from download center db (bxitem)</param>
		/// <returns>Available update or null.</returns>
		[OperationContract]
		AvailableUpdate GetUpdate(int downloadCenterRecordId);
	}
}
