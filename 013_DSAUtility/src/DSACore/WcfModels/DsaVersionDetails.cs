/*
 * Data-contract record for a released version, with its download location, size, hash and release
 * date, filled by DsaVersion.ToDsaVersionDetails.
 */
using System;

namespace DSACore.WcfModels
{
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;

[DataContract]
	public class DsaVersionDetails
	{
		[DataMember]
		public Version VersionNumber { get; set; }
		[DataMember]
		public string DownloadUrl { get; set; }
		[DataMember]
		public int DownloadSize { get; set; }
    [DataMember]
    public string DownloadHash { get; set; }
    [DataMember]
		public DateTime ReleaseDate { get; set; }
		}
}
