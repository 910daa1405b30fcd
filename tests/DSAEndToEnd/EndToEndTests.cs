using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using DSACore;
using Newtonsoft.Json.Linq;
using Tests.DsaService;
using static Tests.DsaService.ServiceEndpointTests;
using Xunit;

namespace Tests.DsaEndToEnd
{
    /// <summary>
    /// The service as the README's end-to-end section starts it: the example data of stubs/DsaTestData (Devices.xml,
    /// "Test Data" with the installer stand-in's size and hash), the helper beside it, an older version of the tool
    /// in %SystemDrive%\Tools, the automatic scan due, http_proxy naming the mirror stand-in, which serves the
    /// installer stand-in under each record's file at 2048 bytes a second, and the WMI stand-in beside the service with
    /// its example instances.
    /// </summary>
    public sealed class EndToEndService : IDisposable
    {
        const int MirrorPort = 28390;

        public readonly RunningService Service;
        public readonly string Installer = Path.Combine(Sandbox.BinDir, "DriverInstaller.exe");
        public readonly List<string> MirrorRequests = new List<string>();
        readonly Process _mirror;

        public EndToEndService()
        {
            var size = new FileInfo(Installer).Length.ToString();
            var hash = Md5(Installer);
            Service = new RunningService((service, start) =>
            {
                var box = service.Box;
                var data = Path.Combine(Sandbox.RepoRoot, "stubs", "DsaTestData");
                File.Copy(Path.Combine(data, "Devices.xml"), Path.Combine(box.Dir("data"), "Devices.xml"), true);
                foreach (var file in Directory.GetFiles(Path.Combine(data, "Test Data")))
                    File.WriteAllText(Path.Combine(service.LogDirectory, "Test Data", Path.GetFileName(file)), File.ReadAllText(file).Replace("@SIZE@", size).Replace("@HASH@", hash));
                foreach (var file in new[] { "30421/gfx.exe", "30422/wifi.exe", "40001/tool.exe" })
                    File.Copy(Installer, Path.Combine(box.Dir("mirror", Path.GetDirectoryName(file)), Path.GetFileName(file)));
                RunningService.CopyOutput("011_DSAServiceHelper", start.WorkingDirectory);
                RunningService.CopyOutput("stubs/WMI", start.WorkingDirectory);
                start.EnvironmentVariables["WMI_INSTANCES"] = box.LayWmi();

                File.WriteAllText(Path.Combine(box.Root, "tool.cs"), "[assembly: System.Reflection.AssemblyFileVersion(\"0.9.0.0\")] class Tool { static void Main() { } }");
                Process.Start("mcs", $"-out:\"{Path.Combine(box.Dir("drive", "Tools"), "tool.exe")}\" \"{Path.Combine(box.Root, "tool.cs")}\"").WaitForExit();

                service.SetRegistry(RunningService.Settings,
                    $@"<value name=""DataSourceDirectory"" type=""string"">{box.Dir("data")}</value><value name=""DownloadDirectory"" type=""string"">{service.DownloadDirectory}</value>
  <value name=""AutoCheckScanFrequency"" type=""string"">1</value><value name=""AutoCheckScanNextScan"" type=""string"">638000000000000000</value>");
                start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + MirrorPort;
            });

            var mirror = new ProcessStartInfo("mono", $"\"{Path.Combine(Sandbox.BinDir, "Mirror.exe")}\" \"{Service.Box.Dir("mirror")}\" {MirrorPort} 2048")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            _mirror = Process.Start(mirror);
            _mirror.OutputDataReceived += (sender, line) => { lock (MirrorRequests) MirrorRequests.Add(line.Data); };
            _mirror.BeginOutputReadLine();
            // The automatic scan that was due when the service started
            for (var i = 0; i < 300 && !Service.Log.Contains("Next scan at"); i++)
                Thread.Sleep(100);
        }

        public static string Md5(string file) => string.Concat(MD5.Create().ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2")));

        public void Dispose()
        {
            _mirror.Kill();
            Service.Dispose();
        }
    }

    /// <summary>
    /// Scan, download and install as a user's page (REST) and a client program (External) run them, and the automatic
    /// scan, on the stand-ins of the README's end-to-end section.
    /// </summary>
    [Collection("DSAService")]
    public class EndToEndTests : IClassFixture<EndToEndService>
    {
        readonly EndToEndService _e2e;
        readonly long _size;

        public EndToEndTests(EndToEndService e2e)
        {
            _e2e = e2e;
            _size = new FileInfo(e2e.Installer).Length;
        }

        static JToken Rest(string method, string path) => Call(method, "/2/" + path);

        /// <summary>Reads until done holds (or 30 seconds have passed); returns the last value read.</summary>
        static T Until<T>(Func<T> read, Func<T, bool> done)
        {
            var value = read();
            for (var i = 0; i < 600 && !done(value); i++)
            {
                Thread.Sleep(50);
                value = read();
            }
            return value;
        }

        [Fact]
        public void AutoScanRanOnceTheNextScanTimeHadPassed()
        {
            var log = _e2e.Service.Log;
            Assert.Contains("Starting first scan.", log);
            Assert.Contains("Found 3 updates.", log);
            // The next one a day later
            var next = new DateTime(long.Parse(_e2e.Service.Setting("AutoCheckScanNextScan")));
            Assert.InRange(next, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddDays(1));
        }

        [Fact]
        public void RestScanDownloadInstallAndReport()
        {
            // Scan: the devices of Devices.xml matched against the records; the tool found by its file version
            var scan = Rest("POST", "detect/getproductsanddownloads?language=en&country=us");
            Assert.Equal(new[] { "Iris Xe Graphics 30421 31.0.101.4502", "Wi-Fi 6 AX200 30422 23.10.0.8", "Vendor Tool 40001 1.0.0.0" },
                scan["Devices"].Select(d => $"{d["Name"]} {d["UpdatedDriver"]["Id"]} {d["UpdatedDriver"]["Version"]}"));
            var session = "sessionid=" + scan["sessionId"];
            var folder = _e2e.Service.Box.Dir("rest");
            Rest("POST", $"download/setsessiondownloaddirectory?{session}&downloaddirectory={Uri.EscapeDataString(folder)}");
            folder = Path.Combine(folder, "Intel Driver and Support Assistant");
            Func<int, JToken> progress = id => Rest("GET", "download/getprogress?" + session)["Downloads"].Single(d => (int)d["Id"] == id);

            // Download through the mirror: 30421 paused on the way and resumed to the full size, 30422 a file whose hash
            // differs from its record's
            Rest("POST", $"download/start?{session}&ids=30421,30422");
            Until(() => (long)progress(30421)["BytesDownloaded"], bytes => bytes > 0);
            Rest("POST", $"download/pause?{session}&id=30421");
            Thread.Sleep(300);
            var paused = (long)progress(30421)["BytesDownloaded"];
            Thread.Sleep(700);
            Assert.Equal(paused, (long)progress(30421)["BytesDownloaded"]);
            Assert.True(paused < _size);
            Rest("POST", $"download/resume?{session}&id=30421");
            var done = Until(() => progress(30421), p => (int)p["Status"] != (int)DownloadState.Downloading);
            Assert.Equal(((int)DownloadState.Downloaded, _size, _size), ((int)done["Status"], (long)done["Size"], (long)done["BytesDownloaded"]));
            Assert.Equal(EndToEndService.Md5(_e2e.Installer), EndToEndService.Md5(Path.Combine(folder, "gfx.exe")));
            lock (_e2e.MirrorRequests)
                Assert.Contains("GET http://downloadmirror.vendor.example/30421/gfx.exe 200 " + _size, _e2e.MirrorRequests);
            Assert.Equal((int)DownloadState.Failed, (int)Until(() => progress(30422), p => (int)p["Status"] == (int)DownloadState.Failed || (int)p["Status"] == (int)DownloadState.Downloaded)["Status"]);
            Assert.Contains("File hash is incorrect for driver 30422", _e2e.Service.Log);

            // Cancelled on the way (the part is deleted), then retried
            Rest("POST", $"download/start?{session}&ids=40001");
            Until(() => (long)progress(40001)["BytesDownloaded"], bytes => bytes > 0);
            Rest("POST", $"download/cancel?{session}&id=40001");
            Assert.Equal((int)DownloadState.Cancelled, (int)Until(() => progress(40001), p => (int)p["Status"] != (int)DownloadState.Downloading)["Status"]);
            Assert.False(File.Exists(Path.Combine(folder, "tool.exe")));
            Rest("POST", $"download/retry?{session}&id=40001");
            done = Until(() => progress(40001), p => (int)p["Status"] == (int)DownloadState.Downloaded || (int)p["Status"] == (int)DownloadState.Failed);
            Assert.Equal(((int)DownloadState.Downloaded, _size), ((int)done["Status"], (long)done["BytesDownloaded"]));

            // Install: the helper runs each installer; the driver is checked by its version in WMI, the tool by its file version
            Rest("POST", $"install/start?{session}&ids=30421,40001");
            var installs = Until(() => Rest("GET", "install/getprogress?" + session)["Installs"], all => all.All(i => (int)i["Status"] < (int)InstallationStatus.Unstarted));
            Assert.Equal(new[] { "30421 0", "40001 0" }, installs.Select(i => $"{i["Id"]} {i["Status"]}"));
            Assert.EndsWith("/install=%SystemDrive%/Tools/tool.exe", File.ReadAllLines(Path.Combine(folder, "DriverInstaller.log"))[1]);
            Assert.Equal("1.0.0.0", FileVersionInfo.GetVersionInfo(Path.Combine(_e2e.Service.Box.SystemDrive, "Tools", "tool.exe")).FileVersion);
            Assert.Contains("Driver found: Intel Corporation Iris Xe Graphics 01/01/2021 31.0.101.4502", _e2e.Service.Log);

            // The system report: the devices, and the board and BIOS that WMI names
            var report = (string)Rest("GET", "report/reporthtml?" + session);
            Assert.All(new[] { "Wi-Fi 6 AX200", "EXB10-Board", "EXB10.0042" }, text => Assert.Contains(text, report));
        }

        [Fact]
        public void ExternalScanDownloadInstallAndIsLatest()
        {
            var external = Channel<DSAExternalService.IExternal>("28382/DSAExternalService/External");
            var session = external.GetProductsAndDownloads("en", "us").SessionId;
            external.StartDownload(session, new List<int> { 30421 });
            var download = Until(() => external.DownloadProgress(session).Single(), d => d.Status != (int)DownloadState.Downloading);
            Assert.Equal(((int)DownloadState.Downloaded, _size), (download.Status, download.BytesDownloaded));

            external.StartInstall(session, new List<int> { 30421 });
            Assert.Equal((int)InstallationStatus.Success, Until(() => external.InstallProgress(session).Single(), i => i.Status < (int)InstallationStatus.Unstarted).Status);

            // is-latest from version-dev.json: the running version, then a newer one
            var latest = external.IsLatest();
            Assert.Equal((true, "1.0.0.0"), (latest.IsLatest, latest.InstalledVersion));
            var version = Path.Combine(_e2e.Service.LogDirectory, "Test Data", "version-dev.json");
            File.WriteAllText(version, File.ReadAllText(version).Replace("\"1.0.0.0\"", "\"1.0.1.0\""));
            Assert.False(external.IsLatest().IsLatest);
        }
    }
}
