using System.Collections.Generic;
using System.ServiceModel;
using DSACore.Models;

namespace DSACommunicationService
{
	/// <summary>
	/// ILogging encapsulates all logic related to sending messages for
	/// logging and tracing
	/// </summary>
	[ServiceContract]
	public interface ILogging
	{
		/// <summary>
		/// Writes out an information message
		/// </summary>
		/// <param name="message">Information message to write out</param>
		[OperationContract]
		void TraceInformation(string message);

		/// <summary>
		/// Writes out a warning message
		/// </summary>
		/// <param name="message">Warning message to write out</param>
		[OperationContract]
		void TraceWarning(string message);

		/// <summary>
		/// Writes out a error message
		/// </summary>
		/// <param name="message">Error message to write out</param>
		[OperationContract]
		void TraceError(string message, bool skipAddKeyValue = false);

		/// <summary>
		/// Writes out messages from the Client
		/// </summary>
		/// <param name="messages">Information messages to write out to the log files</param>
		[OperationContract]
		void TraceInformationMessages(List<LogMessage> messages);

		/// <summary>
		/// Reports the result of one update's install; isInstallSuccess is false when the install
		/// failed.
		/// </summary>
		[OperationContract]
		void LogForDca(AvailableUpdate availableUpdate, bool isInstallSuccess);
	}
}
