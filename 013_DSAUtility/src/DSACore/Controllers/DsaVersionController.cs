/*
 * Gets the latest released version description and compares version numbers. The static
 * constructor creates the single shared instance and an IConfiguration. GetLatestDsaDetails passes
 * the request to that configuration and turns any exception into a logged null.
 * ParseVersionDetails deserializes JSON into the internal DsaVersion, requires every field to be
 * filled, and maps the result to the DsaVersionDetails contract. IsUpToDate never throws and leans
 * toward reporting up to date.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using DSACore.WcfModels;
using DSACore.Controllers.Network;
using DSACore.Interfaces;
using DSAUtility;

namespace DSACore.Controllers
{
  public class DsaVersionController : LoggingBaseClass
  {
    private static readonly DsaVersionController _instance;
    private static readonly IConfiguration _configuration;

    static DsaVersionController()
    {
      _instance = new DsaVersionController();
      _configuration = new ConfigurationController();
    }

    public static DsaVersionController GetInstance()
    {
      return _instance;
    }

    /// <summary>
    /// Callers get null rather than an exception when the configuration lookup fails.
    /// </summary>
    public DsaVersionDetails GetLatestDsaDetails()
    {
      try
      {
        return _configuration.GetVersion();
      }
      catch (Exception ex)
      {
        DsaUtility.Logging.TraceError("Failed to get latest DSA version", ex, GetType());
        return null;
      }
    }

    /// <summary>
    /// Each check throws rather than returning partial details, so JSON missing any field never
    /// yields a result; a DownloadSize of 0 counts as missing.
    /// </summary>
    public DsaVersionDetails ParseVersionDetails(string json)
    {
      var dsaVersion = JsonConvert.DeserializeObject<DsaVersion>(json);
      if (dsaVersion.LatestVersion == null) throw new ArgumentNullException();
      if (dsaVersion.DownloadUrl == null) throw new ArgumentNullException();
      if (dsaVersion.DownloadSize == 0) throw new ArgumentOutOfRangeException();
      if (dsaVersion.DownloadHash == null) throw new ArgumentNullException();
      if (dsaVersion.ReleaseDate == DateTime.MinValue) throw new ArgumentNullException();

      return dsaVersion.ToDsaVersionDetails();
    }

    public bool IsUpToDate(Version latestVersion, Version currentVersion)
    {
      TraceMethodStart();
      bool isUpToDate;
      try
      {
        // Example: latest 1.2 and current 1.3 gives i < 0, a warning and true; latest 1.3 and
        // current 1.2 gives i > 0 and false.
        var i = latestVersion.CompareTo(currentVersion);
        if (i < 0)
        {
          DsaUtility.Logging.TraceWarning("This version is newer then the latest released version.", GetType());
          isUpToDate = true;
        }
        else
        {
          isUpToDate = i == 0;
        }
      }
      catch (Exception ex)
      {
        // Any failure, such as a null latestVersion making CompareTo throw, reports up to date, so
        // no update is offered.
        DsaUtility.Logging.TraceWarning("Error determining if IDSA is up-to-date. Defaulting to yes.", ex, GetType());
        isUpToDate = true;
      }
      TraceMethodEnd($"{isUpToDate}");
      return isUpToDate;
    }
  }

  /// <summary>
  /// Deserialization target whose property names Newtonsoft matches to the JSON fields; it is
  /// mapped to DsaVersionDetails before leaving this class.
  /// </summary>
  internal class DsaVersion
  {
    public Version LatestVersion { get; set; }
    public string DownloadUrl { get; set; }
    public int DownloadSize { get; set; }
    public string DownloadHash { get; set; }
    public DateTime ReleaseDate { get; set; }

    public DsaVersionDetails ToDsaVersionDetails()
    {
      return new DsaVersionDetails
      {
        VersionNumber = LatestVersion,
        DownloadUrl = DownloadUrl,
        DownloadSize = DownloadSize,
        DownloadHash = DownloadHash,
        ReleaseDate = ReleaseDate
      };
    }
  }
}
