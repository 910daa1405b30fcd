using System;
using System.Diagnostics;
using System.IO;

namespace BelviTec
{
    public static class Utility
    {
        /// <summary>
        /// The DownloadDirectory setting; while it is not set, the user's Downloads folder.
        /// </summary>
        public static string GetDownloadDirectory(DsaClient client)
        {
            var downloadDirectory = client.GetStringSetting("DownloadDirectory");
            return string.IsNullOrEmpty(downloadDirectory)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")
                : downloadDirectory;
        }

        /// <summary>
        /// Runs the installer that DownloadLatestIduu saved into the folder under the URL's file name and waits for
        /// it; true when it exits with 0.
        /// </summary>
        public static bool InstallNewIduu(string url, string folderPath)
        {
            using (var installer = Process.Start(Path.Combine(folderPath, url.Substring(url.LastIndexOf('/') + 1))))
            {
                installer.WaitForExit();
                return installer.ExitCode == 0;
            }
        }
    }
}
