/*
 * Installs one downloaded update for a session and record pair. Start asks the service for the
 * install details, checks that the file on disk has the expected size and hash, and only then
 * passes it to InstallFile, which picks an installer by file extension. A zip is extracted, its
 * extract path is sent back to the service, and the first installer found inside is run. The
 * result is the installer's exit code, or -1 when details, size, hash or extraction fail. Unknown
 * file types and archives with nothing to install throw to the caller instead.
 */
using System;
using System.IO;
using System.Linq;
using DSAUtility;
using DSACommunicationServiceProxy;
using static DSAUtility.DsaUtility;
using static DSAUtility.SecurityController;

namespace DSAServiceHelper
{
    /// <summary>
    /// Installs the detected updates
    /// </summary>
    class Install : LoggingBaseClass
    {
        // Start installation.
        internal int Start(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart($"sessionId: {sessionId}, downloadCenterRecordId: {downloadCenterRecordId}", nameof(Start));
            var retVal = -1;

            InstallDetail installDetail;
            // The client is disposed right after the call, so no service connection stays open
            // during hashing and installation.
            using (DsaClient service = new())
            {
                installDetail = service.GetInstallDetail(sessionId, downloadCenterRecordId);
            }

            if (installDetail != null)
            {
                var archivePath = Path.Combine(installDetail.DownloadDirectory, installDetail.FileName);
                // If the file is missing, reading Length throws, and Start does not catch that
                // exception.
                FileInfo archive = new(archivePath);

                // Strong verification before installing downloaded files
                if (archive.Length == installDetail.FileSize)
                {
                    // The size check runs first, so a file of the wrong length is rejected without
                    // being read for hashing.
                    var sha1Hash = CalculateFileHash(archivePath);
                    // An empty expected hash is rejected outright. string.Equals compares
                    // ordinally and is case-sensitive, so both hashes must use the same text form.
                    if (!string.IsNullOrEmpty(installDetail.FileHash) && string.Equals(sha1Hash, installDetail.FileHash))
                    {
                        // FileInfo.Extension keeps the leading dot, for example ".zip", which is
                        // the form the switch cases expect.
                        retVal = InstallFile(installDetail, archive.Extension, sessionId, downloadCenterRecordId);
                    }
                    else
                    {
                        DsaUtility.Logging.TraceError($"Wrong file hash for {downloadCenterRecordId}", GetType());
                    }
                }
                else
                {
                    DsaUtility.Logging.TraceError($"Wrong file size for {downloadCenterRecordId}", GetType());
                }
            }
            else
            {
                DsaUtility.Logging.TraceError($"Failed to get install detail for {sessionId}, {downloadCenterRecordId}", GetType());
            }

            TraceMethodEnd($"{retVal}", nameof(Start));
            return retVal;
        }

        /// <summary>
        /// Installs downloads
        /// </summary>
        /// <param name="extension">File extension</param>
        /// <param name="downloadCenterRecordId">Download center record ID</param>
        /// <returns>Exit code of the installation, -1: Error</returns>
        private int InstallFile(InstallDetail installDetail, string extension, ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart($"extension: {extension}, recordId: {downloadCenterRecordId}", nameof(InstallFile));
            var installationHelper = new InstallationHelper();
            int retVal;
            var filePath = Path.Combine(installDetail.DownloadDirectory, installDetail.FileName);
            var folderPath = installDetail.DownloadDirectory;

            // Lowercasing lets ".ZIP" or ".Exe" match the cases below.
            switch (extension.ToLower())
            {
                case ".zip":
                    string extractPath;
                    extractPath = installationHelper.ExtractArchive(filePath);
                    if (extractPath == null)
                    {
                        // A failed extraction returns -1 early and skips the closing trace.
                        return -1;
                    }

                    using (DsaClient service = new())
                    {
                        // The extract path is reported before any installer runs, so the service
                        // has it even if installation later throws.
                        service.SetArchiveExtractPath(sessionId, downloadCenterRecordId, extractPath);
                    }

                    // The search order is executable, then MSI, then INF, and the first kind found
                    // wins. Each installer runs with its own folder inside the extract path as the
                    // working directory.
                    var exePath = installationHelper.FindExesInDirectory(extractPath);
                    if (!string.IsNullOrWhiteSpace(exePath))
                    {
                        var dir = Path.GetDirectoryName(exePath);
                        retVal = installationHelper.StartExecutableInShell(exePath, dir, installDetail.CommandParameters);
                        break;
                    }
                    
                    var msiPath = installationHelper.FindMsisInDirectory(extractPath);
                    if (!string.IsNullOrWhiteSpace(msiPath))
                    {

                        retVal = installationHelper.StartMsi(msiPath, Path.GetDirectoryName(msiPath), out _);
                        break;
                    }

                    // INF files are filtered by the hardware signature. When several match, only a
                    // warning is logged and the first one is installed.
                    var infPaths = installationHelper.FindInfsInDirectory(extractPath, installDetail.HardwareSignature);
                    if (infPaths.Any())
                    {
                        if (infPaths.Length > 1)
                        {
                            DsaUtility.Logging.TraceWarning($"Multiple .INF files found in {filePath} matching {installDetail.HardwareSignature}", GetType());
                        }
                        retVal = installationHelper.InstallInf(infPaths.First());
                        break;
                    }
                    // An archive with nothing installable throws. Start lets the exception through
                    // to Main, which logs it and keeps -1.
                    throw new Exception($"No files to install found in {filePath}");

                case ".exe":
                    // Top-level files run from the download directory. Command parameters are
                    // passed to executables only, never to MSI packages.
                    retVal = installationHelper.StartExecutableInShell(filePath, folderPath, installDetail.CommandParameters);
                    break;
                case ".msi":
                    retVal = installationHelper.StartMsi(filePath, folderPath, out _);
                    break;
                default:
                    // Any other extension throws rather than returning -1.
                    throw new Exception($"File type {extension} is unknown.");
            }

            TraceMethodEnd($"{retVal}", nameof(InstallFile));
            return retVal;
        }
    }
}
