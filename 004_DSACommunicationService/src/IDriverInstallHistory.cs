using System.Collections.Generic;
using System.ServiceModel;
using DSACore.Models;

namespace DSACommunicationService
{
	/// <summary>
	/// IDriverInstallHistory defines methods related to recording intel system updates
	/// that were installed
	/// </summary>
	[ServiceContract]
	public interface IDriverInstallHistory
	{
		/// <summary>
		/// Takes no arguments, so it records whatever install state the service already holds.
		/// </summary>
		[OperationContract]
		void SaveDriverInstallHistory();

		/// <summary>
		/// Hides a single entry by its download record ID; hidden entries are left out of
		/// GetVisibleDriverInstallHistory.
		/// </summary>
		[OperationContract]
		void HideDriverInInstallHistory(string downloadRecordId);

		[OperationContract]
		void HideAllDriversInInstallHistory();

		[OperationContract]
		List<DriverInstallHistory> GetVisibleDriverInstallHistory();
	}
}
