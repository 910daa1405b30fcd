using System.Collections.Generic;
using System.ServiceModel;
using DSACore.Models;

namespace DSACommunicationService
{
	/// <summary>
	/// IDownloadFlow encapsulates all logic related to selecting, downloading,
	/// and providing information about selected drivers
	/// </summary>
	[ServiceContract]
	public interface IDownloadFlow
	{
		/// <summary>
		/// Registers the download directory with a download session
		/// </summary>
		/// <param name="sessionId">Identifier for the active session</param>
		/// <param name="downloadDirectory">Download directory</param>
		[OperationContract]
		void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory);

		/// <summary>
		/// Starts the given downloads into downloadDirectory and returns them as accepted by the
		/// service. Their IDs are the keys used by the pause, resume, stop and retry operations.
		/// </summary>
		[OperationContract]
		List<Download> DownloadDrivers(List<Download> downloads, IntelMotherboard motherboard, string downloadDirectory);

		[OperationContract]
		void PauseDownload(string downloadId);

		[OperationContract]
		void ResumeDownload(string downloadId);

		[OperationContract]
		void StopDownload(string downloadId);

		[OperationContract]
		void RetryDownloadDriver(string downloadId);

		/// <summary>
		/// Keyed by download ID, so a client can match each progress entry to the download it
		/// started.
		/// </summary>
		[OperationContract]
		Dictionary<string, DownloadProgress> GetDownloadProgress();

		/// <summary>
		/// Clears the download state so that a new set of downloads can begin.
		/// </summary>
		[OperationContract]
		void ResetDownload();
	}
}
