using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using DSACore;
using Tests.DsaService;
using static Tests.DsaService.ServiceEndpointTests;
using Xunit;

namespace Tests.DsaServiceHelper
{
    /// <summary>
    /// The running service (RunningService) with the helper's build output laid into its install folder, as the README
    /// lays them, and the scan's record 30421 naming the installer stand-in's size and hash.
    /// </summary>
    public sealed class HelperService : IDisposable
    {
        public readonly RunningService Service = new RunningService();
        public readonly string Install, Installer = Path.Combine(Sandbox.BinDir, "DriverInstaller.exe");

        public HelperService()
        {
            Install = Service.Box.Dir("drive", "Program Files", "Intel", "Driver and Support Assistant");
            RunningService.CopyOutput("011_DSAServiceHelper", Install);
            var records = Path.Combine(Service.LogDirectory, "Test Data", "GetDownloads.xml");
            var hash = string.Concat(MD5.Create().ComputeHash(File.ReadAllBytes(Installer)).Select(b => b.ToString("x2")));
            File.WriteAllText(records, File.ReadAllText(records).Replace("<Size>1048576</Size><Hash>0123456789abcdef</Hash>",
                $"<Size>{new FileInfo(Installer).Length}</Size><Hash>{hash}</Hash>"));
        }

        public void Dispose() => Service.Dispose();
    }

    /// <summary>
    /// Each verb of DSAServiceHelper.exe, started as the service starts it (from the install folder) beside the running
    /// service; the browser stand-in lies on the PATH under the product page's URL.
    /// </summary>
    [Collection("DSAService")]
    public class ServiceHelperTests : IClassFixture<HelperService>
    {
        const string Page = "https://www.vendor.example/content/www/us/en/support/dsa-beta.html";

        readonly HelperService _helper;
        readonly Sandbox _box;
        readonly string _browser;

        public ServiceHelperTests(HelperService helper)
        {
            _helper = helper;
            _box = helper.Service.Box;
            _browser = _box.Dir("browser");
            var pages = _box.Dir("browser", "https:", "www.vendor.example", "content", "www", "us", "en", "support");
            File.Copy(_box.LayStub("Browser", "browser", pages), Path.Combine(pages, "dsa-beta.html"), true);
        }

        /// <summary>Runs the helper with a verb; returns its exit code, its output and what it logged.</summary>
        (int ExitCode, string Output, string Log) Helper(string args)
        {
            var log = Path.Combine(_helper.Service.LogDirectory, "ServiceHelper.log");
            var logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            var psi = new ProcessStartInfo("mono", "DSAServiceHelper.exe " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = _helper.Install,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = _box.Registry;
            psi.EnvironmentVariables["ProgramData"] = _box.ProgramData;
            psi.EnvironmentVariables["HOME"] = _box.Dir("home");
            psi.EnvironmentVariables["LANG"] = "C";
            psi.EnvironmentVariables["PATH"] = _browser + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(psi))
            {
                // The output ends when the programs the helper started (which share it) have ended too.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return (process.ExitCode, output, reader.ReadToEnd().Substring((int)logged));
            }
        }

        /// <summary>Lays the installer as the record's file into the session's download folder; returns the installer's log.</summary>
        string LayInstaller(ulong sessionId)
        {
            var folder = Dsa.GetInstallDetail(sessionId, 30421).DownloadDirectory;
            Directory.CreateDirectory(folder);
            File.Copy(_helper.Installer, Path.Combine(folder, "gfx.exe"), true);
            var log = Path.Combine(folder, "DriverInstaller.log");
            File.Delete(log);
            return log;
        }

        [Fact]
        public void ResolveSetsTheSessionDownloadFolderInTheService()
        {
            var sessionId = Scan();
            Assert.Equal(0, Helper("resolve " + sessionId).ExitCode);
            Assert.Equal(Path.Combine(_box.Dir("home"), "Downloads", "Intel Driver and Support Assistant"), Dsa.GetInstallDetail(sessionId, 30421).DownloadDirectory);

            var (exitCode, _, log) = Helper("resolve 9999");
            Assert.Equal(255, exitCode);
            Assert.Contains("ResolveDownloadDirectory: : Failed for 9999", log);
        }

        [Fact]
        public void InstallRunsTheInstallerAfterTheHashCheckAndHandsOnItsId()
        {
            var sessionId = Scan();
            var installerLog = LayInstaller(sessionId);
            var (exitCode, output, _) = Helper($"install {sessionId} 30421");

            // The helper runs elevated: it hands on itself, then the installer; the exit code keeps the id's low 8 bits.
            var installerPid = int.Parse(File.ReadAllText(installerLog).Split(' ')[0]);
            Assert.Equal(installerPid.ToString(), output.Split('\n')[1]);
            Assert.Equal(installerPid & 0xFF, exitCode);

            // Same size, another hash
            var file = Path.Combine(Path.GetDirectoryName(installerLog), "gfx.exe");
            var bytes = File.ReadAllBytes(file);
            Array.Reverse(bytes);
            File.WriteAllBytes(file, bytes);
            File.Delete(installerLog);
            string log;
            (exitCode, _, log) = Helper($"install {sessionId} 30421");
            Assert.Equal(255, exitCode);
            Assert.Contains("Wrong file hash for 30421", log);
            Assert.False(File.Exists(installerLog));
        }

        [Fact]
        public void ServiceInstallFollowsTheHelperToTheInstallersEnd()
        {
            var sessionId = Scan();
            var installerLog = LayInstaller(sessionId);
            Call("POST", $"/2/install/start?sessionid={sessionId}&ids=30421");
            // Unstarted or Installing until the install has ended
            for (var i = 0; i < 300 && (int)Call("GET", "/2/install/getprogress?sessionid=" + sessionId)["Installs"][0]["Status"] >= (int)InstallationStatus.Unstarted; i++)
                Thread.Sleep(100);

            var installerPid = File.ReadAllText(installerLog).Split(' ')[0];
            Assert.Contains($"Installer process id to watch: {installerPid}.", _helper.Service.Log);
            Assert.Contains($"Installer process ({installerPid}) exited", _helper.Service.Log);
        }

        [Fact]
        public void InstallStartupAndRestartFlagOpenTheProductPage()
        {
            File.Copy(Path.Combine(Sandbox.BinDir, "DSATray.exe"), Path.Combine(_helper.Install, "DSATray.exe"), true);
            var (exitCode, output, _) = Helper("installstartup");
            Assert.Equal(0, exitCode);
            // The tray started, and stopped where Mono has no WPF.
            Assert.Contains("PresentationFramework", output);

            Assert.Equal(0, Helper("restartflag").ExitCode);
            Assert.Equal(new[] { Page, Page }, File.ReadAllLines(Path.Combine(_browser, "browser.log")));
        }

        [Fact]
        public void StopTrayEndsAtTheTrayConnection()
        {
            var (exitCode, _, log) = Helper("stoptray");
            Assert.Equal(255, exitCode);
            // Mono has no named pipes (net.pipe), where the tray serves Stop.
            Assert.Contains("Failed to stop tray", log);
        }
    }
}
