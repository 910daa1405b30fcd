/*
 * Prepares and launches update installers. ExtractArchive unpacks a downloaded zip, the Find
 * methods search the extracted folder tree for an .exe, an .msi or matching .inf files, and the
 * Start and Install methods hand the path to the shell, msiexec or pnputil. Every launch goes
 * through Start, which logs the command line and the resulting process id and turns failures into
 * -1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DSAUtility
{
    /// <summary>
    /// Finds and starts the installer of a downloaded update. The Start and Install methods
    /// return the id of the installer process, or -1 when it could not be started.
    /// </summary>
    public class InstallationHelper : LoggingBaseClass
    {
        /// <summary>
        /// Extracts the archive into a folder of its name beside it; null on failure.
        /// </summary>
        public string ExtractArchive(string archivePath)
        {
            TraceMethodStart(archivePath);
            var extractPath = Path.Combine(Path.GetDirectoryName(archivePath), Path.GetFileNameWithoutExtension(archivePath));
            try
            {
                // An earlier extraction is removed first, because ExtractToDirectory does not
                // overwrite existing files and would fail.
                if (Directory.Exists(extractPath))
                {
                    Directory.Delete(extractPath, true);
                }
                ZipFile.ExtractToDirectory(archivePath, extractPath);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to extract " + archivePath, ex, GetType());
                extractPath = null;
            }
            TraceMethodEnd(extractPath);
            return extractPath;
        }

        public string FindExesInDirectory(string directory)
        {
            // The search includes subfolders. When several files match, the first one returned is
            // used; when none match, the result is null.
            return FindFiles(directory, "*.exe").FirstOrDefault();
        }

        public string FindMsisInDirectory(string directory)
        {
            return FindFiles(directory, "*.msi").FirstOrDefault();
        }

        /// <summary>
        /// The .inf files that name the hardware signature.
        /// </summary>
        public string[] FindInfsInDirectory(string directory, string hardwareSignature)
        {
            // A null signature matches nothing and gives an empty array. Otherwise every .inf is
            // read whole and matched as a case-insensitive substring.
            return FindFiles(directory, "*.inf")
                .Where(inf => hardwareSignature != null && File.ReadAllText(inf).IndexOf(hardwareSignature, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToArray();
        }

        public int StartExecutableInShell(string executablePath, string workingDirectory, string arguments)
        {
            return Start(new ProcessStartInfo(executablePath, arguments ?? "") { UseShellExecute = true, WorkingDirectory = workingDirectory });
        }

        public int StartMsi(string msiPath, string workingDirectory, out string arguments)
        {
            // /i installs the package, /qn shows no user interface and /norestart prevents an
            // automatic reboot. The command line is also handed back through arguments.
            arguments = $"/i \"{msiPath}\" /qn /norestart";
            return Start(new ProcessStartInfo("msiexec.exe", arguments) { UseShellExecute = false, WorkingDirectory = workingDirectory });
        }

        public int InstallInf(string infPath)
        {
            // pnputil adds the driver package to the driver store and installs it on matching
            // devices, running in the .inf's folder.
            return Start(new ProcessStartInfo("pnputil.exe", $"/add-driver \"{infPath}\" /install") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(infPath) });
        }

        private int Start(ProcessStartInfo startInfo)
        {
            TraceMethodStart($"{startInfo.FileName} {startInfo.Arguments}");
            var processId = -1;
            try
            {
                // Process.Start can return null when it starts no new process, which gives -1.
                // Disposing frees only the Process object; the installer keeps running.
                using (var process = Process.Start(startInfo))
                {
                    processId = process?.Id ?? -1;
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to start " + startInfo.FileName, ex, GetType());
            }
            TraceMethodEnd($"{processId}");
            return processId;
        }

        private static string[] FindFiles(string directory, string pattern)
        {
            return Directory.GetFiles(directory, pattern, SearchOption.AllDirectories);
        }
    }
}
