/*
 * Checks which URLs DSAUtility accepts for fetching and downloading, how a server certificate's
 * policy errors are judged, the hash format used on downloaded files, and how version strings and
 * version arrays are ordered. The URL cases expect different results in production and other
 * builds, so each case carries both answers.
 */
using System.IO;
using System.Net.Security;
using global::DSAUtility;
using Xunit;

namespace Tests.DSAUtility
{
    /// <summary>Which URLs may be fetched and downloaded, the hash a download is checked with, and version comparison.</summary>
    public class SecurityAndVersionTests
    {
        [Theory]
        [InlineData("https://downloadmirror.vendor.example/a/gfx.exe", true, true, true)]
        [InlineData("https://www.vendor.example/config/os-list.json", true, true, false)]
        [InlineData("http://dcmirror-tst.vendor.example/a/gfx.exe", false, true, true)]
        [InlineData("https://staging.partner.example/os-list.json", false, true, false)]
        [InlineData("https://downloadmirror.vendor.example.evil.example/a.exe", false, false, false)]
        [InlineData("https://downloads.example/IDSA/DSA_manifests.xml", false, false, false)]
        public void UrlsAreCheckedByHostSchemeAndBuild(string url, bool validInProd, bool validElsewhere, bool isDownloadMirror)
        {
            // The expected answer depends on the build: a staging or plain-http host is accepted
            // only outside production, and a host that merely begins with a mirror's name is
            // refused everywhere.
            var valid = Common.IsProdBuild() ? validInProd : validElsewhere;
            Assert.Equal(valid, SecurityController.ValidateUrl(url));
            // A URL passes as a download only if it is valid and its host is a download mirror, so
            // the configuration URL is valid but not downloadable.
            Assert.Equal(valid && isDownloadMirror, SecurityController.VerifyDownloadUrl(url));
        }

        [Fact]
        public void ServerCertificatesWithErrorsAreRefusedInEveryBuild()
        {
            // The sender, certificate and chain are null, so the answer rests on the policy errors
            // alone.
            Assert.True(DownloadController.RemoteServerCertificateValidationCallback(null, null, null, SslPolicyErrors.None));
            Assert.False(DownloadController.RemoteServerCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void FileHashIsLowerCaseMd5()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            try
            {
                // The MD5 of the three bytes "abc", written as lowercase hex without separators.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SecurityController.CalculateFileHash(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("1.10", "1.9", 1)]
        [InlineData("1.2", "1.2.0", 0)]
        [InlineData("27.20.100.9316", "27.20.100.9415", -1)]
        [InlineData(null, "1.0", -1)]
        [InlineData("1.0", null, -1)]
        public void VersionsCompareByNumbers(string installed, string update, int expected)
        {
            // Parts compare as numbers, so 1.10 is newer than 1.9 (10 > 9), a trailing zero part
            // changes nothing, and a null on either side gives -1.
            Assert.Equal(expected, Common.CompareVersions(installed, update));
        }

        [Fact]
        public void NonNumericVersionsCompareAsText()
        {
            // When a part is not a number, the strings compare as text, so "a" sorts before "b".
            Assert.True(Common.CompareVersions("1.2a", "1.2b") < 0);
        }

        [Theory]
        [InlineData(new int[0], new[] { 1 }, -1)]
        [InlineData(new[] { 1, 2 }, new int[0], 1)]
        [InlineData(new[] { 1, 2 }, new[] { 1, 2, 0 }, 0)]
        [InlineData(new[] { 1, 3 }, new[] { 1, 2, 9 }, 1)]
        public void MaskedVersionsCompareWithZeroPadding(int[] installed, int[] update, int expected)
        {
            // The shorter array counts as padded with zeros, and the first differing element
            // decides: {1,3} against {1,2,9} is decided at 3 > 2.
            Assert.Equal(expected, Common.CompareVersionsViaArray(installed, update));
        }
    }
}
