using System.Collections.Generic;
using System.ServiceModel;
using DSACore.Models;

namespace DSACommunicationService
{
	/// <summary>
	/// The IDownloadCenter service contract enables access to the Intel product 
	/// hierarchy and driver updates. 
	/// </summary>
	[ServiceContract]
	public interface IDownloadCenter
	{
		/// <summary>
		/// Gets product hierarchy for Intel desktop motherboards from Download Center.
		/// </summary>
		/// <returns>
		/// List of Intel desktop motherboard product lines.
		/// </returns>
		[OperationContract]
		List<ProductGroup> GetProductLines();

		/// <summary>
		/// Returns the motherboards in one product group; groupId is expected to come from a group
		/// returned by GetProductLines.
		/// </summary>
		[OperationContract]
		List<IntelMotherboard> GetMotherboards(int groupId);

		/// <summary>
		/// Retrieves the Operating System details from Download Center.
		/// </summary>
		/// <returns>A dictionary of Operating System IDs and the matching data.</returns>
		[OperationContract]
		Dictionary<int, DownloadCenterOperatingSystem> GetOsDetails();

		/// <summary>
		/// Tests the availability of the Intel Download Center API.
		/// </summary>
		/// <returns><c>true</c>, if the API is available, otherwise <c>false</c>.</returns>
		[OperationContract]
		bool IsApiAvailable();
	}
}
