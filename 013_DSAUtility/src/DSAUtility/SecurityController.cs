/*
 * Accepts or rejects network addresses by host and scheme according to the build kind, and
 * computes MD5 hashes as lowercase hex. ValidateUri holds the shared rule, and VerifyDownloadUrl
 * narrows it to a fixed list of download hosts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DSAUtility
{
  public static class SecurityController
  {
    private static readonly List<string> _downloadDomains = new List<string>
    {
      "downloadmirror.vendor.example",
      "dcmirror-tst.vendor.example"
    };

    public static bool ValidateUrl(string url)
    {
      return ValidateUri(new Uri(url, UriKind.Absolute));
    }

    public static bool ValidateUri(Uri uri)
    {
      if (Common.IsDevBuild() || Common.IsBetaBuild())
      {
        if (!uri.Host.ToLower().EndsWith(".vendor.example") && uri.Host.ToLowerInvariant() != "staging.partner.example")
          return false;
      }
      else if (!uri.Host.ToLower().EndsWith(".vendor.example"))
      {
        return false;
      }
      return !Common.IsProdBuild() || uri.Scheme == "https";
    }

    public static bool ValidateHttpWebRequest(HttpWebRequest httpWebRequest)
    {
      return ValidateUri(httpWebRequest.RequestUri);
    }

    /// <summary>
    /// The host must pass ValidateUri and exactly match a listed host, so other subdomains fail;
    /// text that is not a valid URI returns false instead of throwing.
    /// </summary>
    public static bool VerifyDownloadUrl(string downloadUrl)
    {
      try
      {
        var uri = new Uri(downloadUrl);
        if (!ValidateUri(uri))
          return false;
        return _downloadDomains.Contains(uri.Host.ToLower());
      }
      catch
      {
        return false;
      }
    }

    public static string CalculateFileHash(string fileToHashFullPath)
    {
      using (var fileStream = File.OpenRead(fileToHashFullPath))
        return ComputeHash(fileStream);
    }

    /// <summary>
    /// Hashes from the stream's current position to its end; each of the 16 bytes becomes two
    /// lowercase hex digits, 32 characters in all.
    /// </summary>
    public static string ComputeHash(Stream inputStream)
    {
      string str;
      using (var md5 = MD5.Create())
      {
        var stringBuilder = new StringBuilder();
        foreach (byte num in md5.ComputeHash(inputStream))
          stringBuilder.Append(num.ToString("x2"));
        str = stringBuilder.ToString();
      }
      return str;
    }
  }
}
