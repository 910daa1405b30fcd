using System.ServiceModel;

namespace DSACommunicationService
{
	/// <summary>
	/// ISession provides methods for retrieving the current session
	/// </summary>
	[ServiceContract]
	public interface ISession
	{
		/// <summary>
		/// Returns if the session is active or not and also sets the active session
		/// </summary>
		[OperationContract]
		bool IsActiveSession();
	}
}
