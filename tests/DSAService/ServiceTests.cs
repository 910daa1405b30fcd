/*
 * Starts the DSA service under mono-service inside a sandbox and checks its start, its stop, and
 * its WCF and REST answers. RunningService lays out the install folder, the data, the "Test Data"
 * files and the registry. It points Mono's registry, ProgramData and SystemDrive into the sandbox,
 * lets an optional prepare step change any of it, starts the process and waits for the startup
 * line. ServiceStartTests starts a service of its own, while ServiceEndpointTests shares one
 * through its class fixture on the fixed ports 28380 (REST) and 28381 and 28382 (net.tcp). The
 * shared "DSAService" collection keeps xUnit from running these classes in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using DSAUtility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.DsaService
{
    /// <summary>
    /// DSAService.exe as the README starts it: mono-service, from the Program Files folder of a sandbox whose install
    /// folder holds 010's build output, with a seeded registry, one graphics device in Devices.xml and its record and
    /// manifest in the log directory's "Test Data".
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        /// <summary>
        /// Written with backslashes; SetRegistry turns them into folder separators.
        /// </summary>
        internal const string Settings = @"software\intel\driver and support assistant\settings";

        /// <summary>
        /// Each service owns its sandbox, and Dispose removes it last, after the process has ended.
        /// </summary>
        public readonly Sandbox Box = new Sandbox();
        /// <summary>
        /// LogDirectory lies under the sandbox's ProgramData, the folder passed as ProgramData
        /// below; Log reads DSAService.log from it.
        /// </summary>
        public readonly string LogDirectory, DownloadDirectory;
        readonly Process _process;

        /// <summary>
        /// xUnit's class fixture uses this parameterless constructor, which runs no prepare step.
        /// </summary>
        public RunningService() : this(null)
        {
        }

        /// <summary>Runs prepare on the laid-out sandbox and the start of the service just before it starts.</summary>
        internal RunningService(Action<RunningService, ProcessStartInfo> prepare)
        {
            var install = Box.Dir("drive", "Program Files", "Intel", "Driver and Support Assistant");
            CopyOutput("010_DSAService", install);

            var data = Box.Dir("data");
            // One device whose installed driver 30.0.100.9999 is older than record 30421's
            // 31.0.101.4502; RestRoutesAnswerJson expects it as the single device.
            File.WriteAllText(Path.Combine(data, "Devices.xml"), @"<Devices><Device><DeviceId>PCI\VEN_8086&amp;DEV_9A49&amp;SUBSYS_00000000&amp;REV_01\3</DeviceId>
  <ClassGuid>{4d36e968-e325-11ce-bfc1-08002be10318}</ClassGuid><Name>Iris Xe Graphics</Name><HardwareIds><HardwareId>PCI\VEN_8086&amp;DEV_9A49&amp;SUBSYS_00000000&amp;REV_01</HardwareId></HardwareIds>
  <Drivers><Driver><Description>Iris Xe Graphics</Description><ReleaseDate>2021-01-01</ReleaseDate><InfFile>C:\Windows\INF\oem12.inf</InfFile><IsOemCustomized>false</IsOemCustomized>
  <Version>30.0.100.9999</Version><Manufacturer>Intel Corporation</Manufacturer></Driver></Drivers></Device></Devices>");
            LogDirectory = Box.Dir("ProgramData", "Intel", "Driver and Support Assistant");
            var testData = Box.Dir("ProgramData", "Intel", "Driver and Support Assistant", "Test Data");
            File.WriteAllText(Path.Combine(testData, "os-list-dev.json"), @"[{""Name"":""Windows 10, 64-bit*"",""EpmId"":88002,""Version"":""10.0"",""Is64"":1,""IsServer"":0}]");
            // DsaSessionOperationsActOnTheSessionOfAScan reads back this file name, the size
            // 1048576 and the hash through GetInstallDetail.
            File.WriteAllText(Path.Combine(testData, "GetDownloads.xml"), @"<Records><Record><RecordId>30421</RecordId><Name>Graphics Driver</Name><Version>31.0.101.4502</Version>
  <ReleaseDate>2023-06-20</ReleaseDate><Files><File><Name>gfx.exe</Name><Url>https://downloadmirror.vendor.example/30421/gfx.exe</Url><Size>1048576</Size><Hash>0123456789abcdef</Hash>
  <OSes><OS>88002</OS></OSes></File></Files></Record></Records>");
            File.WriteAllText(Path.Combine(testData, "DSA_manifests.xml"), @"<Manifests><Manifest><RecordId>30421</RecordId><Components><Component><Id>1</Id><Type>Graphics</Type>
  <HardwareSignatures><HardwareSignature>VEN_8086&amp;DEV_9A49</HardwareSignature></HardwareSignatures><VersionDetectionType>Registry</VersionDetectionType>
  <Version>31.0.101.4502</Version></Component></Components></Manifest></Manifests>");

            DownloadDirectory = Box.Dir("downloads");
            // GetLastScanDetails returns the last three values in the endpoint test. A prepare
            // step that writes Settings again replaces the whole key, these values included.
            SetRegistry(Settings, $@"<value name=""DataSourceDirectory"" type=""string"">{data}</value><value name=""DownloadDirectory"" type=""string"">{DownloadDirectory}</value>
  <value name=""AutoCheckScanFrequency"" type=""string"">0</value><value name=""AutoCheckScanLastScan"" type=""string"">638500000000000000</value>
  <value name=""NumberUpdatesAvailable"" type=""string"">3</value><value name=""UserInitiatedScan"" type=""string"">True</value>");
            SetRegistry(@"software\microsoft\net framework setup\ndp\v4\client", @"<value name=""Release"" type=""int"">528040</value>");
            SetRegistry(@"software\microsoft\windows nt\currentversion",
                @"<value name=""CurrentMajorVersionNumber"" type=""int"">10</value><value name=""CurrentMinorVersionNumber"" type=""int"">0</value>");
            SetRegistry(@"system\currentcontrolset\control\productoptions", @"<value name=""ProductType"" type=""string"">WinNT</value>");

            // The service's paths below Program Files name the install folder itself.
            Process.Start("ln", $"-s .. \"{Path.Combine(Box.Dir("drive", "Program Files", "Intel", "Driver and Support Assistant", "Intel"), "Driver and Support Assistant")}\"").WaitForExit();
            // The lock file lies in the sandbox root, so it is removed with the sandbox.
            var psi = new ProcessStartInfo("mono-service", $"--debug -l:{Path.Combine(Box.Root, "DSAService.lock")} DSAService.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = install,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // MONO_IOMAP=all makes Mono resolve paths without regard to case or backslashes, for
            // the service's Windows-style paths.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Mono keeps its emulated registry under MONO_REGISTRY_PATH; SetRegistry writes into
            // that registry's LocalMachine folder.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Box.Registry;
            psi.EnvironmentVariables["ProgramData"] = Box.ProgramData;
            psi.EnvironmentVariables["SystemDrive"] = Box.SystemDrive;
            // prepare runs after the defaults above and before the start, so it can overwrite any
            // environment variable or registry key and lay extra files.
            prepare?.Invoke(this, psi);
            _process = Process.Start(psi);
            // The wait is 300 tenths, 30 s. A timeout does not throw, so a failed start shows up
            // in the tests' own asserts.
            WaitForLog("Successful startup", 300);
        }

        /// <summary>Copies the build output of a project (of the tests' configuration) into a folder.</summary>
        internal static void CopyOutput(string project, string folder)
        {
            // The bin folder is named after BinDir's last segment: a BinDir of .../bin/Debug/
            // loses its trailing '/' and gives Debug, so the source is <project>/bin/Debug. Files
            // already in the folder are overwritten.
            foreach (var file in Directory.GetFiles(Path.Combine(Sandbox.RepoRoot, project, "bin", Path.GetFileName(Sandbox.BinDir.TrimEnd('/')))))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        }

        internal void SetRegistry(string key, string values) =>
            File.WriteAllText(Path.Combine(Box.Dir("registry", "LocalMachine", key.Replace('\\', '/')), "values.xml"), "<values>" + values + "</values>");

        public string Setting(string name) => Box.RegistryValue(Settings, name);

        public string Log
        {
            get
            {
                // Until the service has written its log this returns empty, so every Contains
                // check fails and the waits keep polling.
                var file = Path.Combine(LogDirectory, "DSAService.log");
                if (!File.Exists(file)) return "";
                // FileShare.ReadWrite lets the file be opened while the service still holds it
                // open for writing. Each read takes the whole log anew.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// As the README stops it: SIGTERM, on which mono-service calls OnStop. Sent again when OnStop has not started
        /// after 5 s (Mono 6.8's signal loop now and then misses one), then waits up to 20 s for OnStop's end, not for
        /// the exit, which Mono's host now and then never finishes.
        /// </summary>
        public void Stop()
        {
            // Sends at most two SIGTERMs, and none when OnStop has already begun; each wait is 50
            // tenths, 5 s.
            for (var sent = 0; sent < 2 && !Log.Contains("Service.OnStop: Start"); sent++)
            {
                Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
                WaitForLog("Service.OnStop: Start", 50);
            }
            WaitForLog("Service.OnStop: End", 200);
        }

        /// <summary>Waits, in tenths of a second, until the log holds the line or the process has ended.</summary>
        void WaitForLog(string line, int tenths)
        {
            // Log is reread every tenth of a second, and a process that has exited ends the wait
            // early even if the line never comes.
            for (var i = 0; i < tenths && !Log.Contains(line) && !_process.HasExited; i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            // Stops the service only while the process runs, then gives it 5 s to exit before
            // killing it. The sandbox is removed last, once nothing writes into it.
            if (!_process.HasExited) Stop();
            if (!_process.WaitForExit(5000)) _process.Kill();
            Box.Dispose();
        }
    }

    [Collection("DSAService")]
    public class ServiceStartTests
    {
        [Fact]
        public void OnStartLogsEachStepAndStopClosesTheHosts()
        {
            using (var service = new RunningService())
            {
                var steps = new[] { "Starting version", "WCF service started", "REST service started", "WCF external service started",
                    "Auto-scan initialized", "Install cleanup initialized", "Successful startup" };
                var log = service.Log;
                Assert.All(steps, step => Assert.Contains(step, log));
                // OrderBy is stable and sorts by first position in the log, so the sorted list
                // equals steps only if each step first appears after the one before it. For
                // example, positions 40 and 10 for the first two steps would swap them and fail
                // the assert.
                Assert.Equal(steps, steps.OrderBy(step => log.IndexOf(step)));

                service.Stop();
                Assert.Contains("RestHttpListener.StopListening: End", service.Log);
                Assert.Contains("Service.OnStop: End", service.Log);
                // With the hosts closed, a TCP connect to any of the three ports is refused and
                // throws SocketException.
                Assert.All(new[] { 28380, 28381, 28382 }, port => Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port)));
            }
        }
    }

    [Collection("DSAService")]
    public class ServiceEndpointTests : IClassFixture<RunningService>
    {
        readonly RunningService _service;

        public ServiceEndpointTests(RunningService service) => _service = service;

        internal static T Channel<T>(string address)
        {
            // 1 << 24 is 16,777,216 bytes, the largest reply the channel accepts.
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 1 << 24 };
            return new ChannelFactory<T>(binding, "net.tcp://127.0.0.1:" + address).CreateChannel();
        }

        /// <summary>
        /// Builds a new factory and channel on each read of Dsa.
        /// </summary>
        internal static DSACommunicationService.IDsa Dsa => Channel<DSACommunicationService.IDsa>("28381/DSACommunicationService/Dsa");

        /// <summary>Calls the REST listener; returns the HTTP status and the ApiResponse.</summary>
        internal static (int Status, JObject Answer) Rest(string method, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:28380" + path);
            request.Method = method;
            // Uses no proxy, so the request goes to the listener even when the environment names
            // one.
            request.Proxy = null;
            // A POST without a body still sends Content-Length: 0.
            if (method == "POST") request.ContentLength = 0;
            HttpWebResponse response;
            // Error statuses throw WebException; its Response is taken so that 400 and 404 come
            // back the way 200 does. A body that is not a JSON object makes JObject.Parse throw.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return ((int)response.StatusCode, JObject.Parse(reader.ReadToEnd()));
        }

        /// <summary>Calls a REST route that must answer 200; returns the ApiResponse's Response.</summary>
        internal static JToken Call(string method, string path)
        {
            var (status, answer) = Rest(method, path);
            Assert.Equal(200, status);
            return answer["Response"];
        }

        /// <summary>
        /// sessionId comes as a JSON string and is parsed to ulong for the WCF session calls.
        /// </summary>
        internal static ulong Scan() => ulong.Parse((string)Call("POST", "/2/detect/getproductsanddownloads?language=en&country=us")["sessionId"]);

        [Fact]
        public void DsaSettingsLandInTheSettingsRegistry()
        {
            var dsa = Dsa;
            var downloads = _service.Box.Dir("other downloads");
            dsa.SetLogDirectorySetting(_service.LogDirectory);
            dsa.SetDownloadDirectorySetting(downloads);
            dsa.SetConcurrentDownloadsSetting(5);
            dsa.SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency.Monthly);
            dsa.SetLanguageSetting(LanguageSetting.Fr);
            dsa.SetSourceEnvironmentSetting(SourceEnvironment.Production);
            dsa.SetOverrideIntelDetectionSetting(true);
            // A value the settings refuse is only logged.
            dsa.SetConcurrentDownloadsSetting(9);

            // Stored as numbers: Monthly as 3, Fr as 1 and Production as 0. ConcurrentDownloads
            // stays 5 after 9 was refused.
            Assert.Equal(new[] { _service.LogDirectory, downloads, "5", "3", "1", "0", "True" },
                new[] { "LoggingDirectory", "DownloadDirectory", "ConcurrentDownloads", "AutoCheckScanFrequency", "LanguageSetting", "SourceEnvironment", "OverrideIntelDetection" }
                    .Select(_service.Setting));

            // The details are compared, as strings, with the registry values seeded in the
            // constructor.
            var details = dsa.GetLastScanDetails();
            Assert.Equal(_service.Setting("AutoCheckScanLastScan"), details.Ticks.ToString());
            Assert.Equal(_service.Setting("NumberUpdatesAvailable"), details.AvailableUpdates.ToString());
            Assert.Equal(_service.Setting("UserInitiatedScan"), details.UserInitiatedScan.ToString());

            // 014's generated proxy of the same contract sets every environment the service knows.
            Channel<global::IDsa>("28381/DSACommunicationService/Dsa").SetSourceEnvironmentSetting(DSACore.SourceEnvironment.Dev);
            // Dev is stored as 2.
            Assert.Equal("2", _service.Setting("SourceEnvironment"));
        }

        [Fact]
        public void DsaSessionOperationsActOnTheSessionOfAScan()
        {
            var dsa = Dsa;
            var sessionId = Scan();

            var detail = dsa.GetInstallDetail(sessionId, 30421);
            Assert.Equal(new[] { "gfx.exe", "1048576", "0123456789abcdef" }, new[] { detail.FileName, detail.FileSize.ToString(), detail.FileHash });
            // Record 30421 is in the session; id 1 is not, and gives null rather than a fault.
            Assert.Null(dsa.GetInstallDetail(sessionId, 1));

            var downloads = _service.Box.Dir("session downloads");
            dsa.SetSessionDownloadDirectory(sessionId, downloads);
            // The session folder gets "Intel Driver and Support Assistant" appended.
            Assert.Equal(Path.Combine(downloads, "Intel Driver and Support Assistant"), dsa.GetInstallDetail(sessionId, 30421).DownloadDirectory);
            dsa.SetArchiveExtractPath(sessionId, 30421, Path.Combine(downloads, "gfx"));

            // An unknown session makes the setter fault; Dsa builds a fresh channel for this call.
            Assert.Throws<FaultException>(() => Dsa.SetSessionDownloadDirectory(sessionId + 1000, downloads));
        }

        [Fact]
        public void RestRoutesAnswerJson()
        {
            var (status, answer) = Rest("POST", "/2/detect/getproductsanddownloads?language=en&country=us");
            Assert.Equal(200, status);
            var device = answer["Response"]["Devices"].Single();
            Assert.Equal(new[] { "Iris Xe Graphics", "30421", "31.0.101.4502" },
                new[] { (string)device["Name"], (string)device["Id"], (string)device["UpdatedDriver"]["Version"] });
            var session = (string)answer["Response"]["sessionId"];

            var downloads = _service.Box.Dir("rest downloads");
            (status, answer) = Rest("POST", "/2/download/setsessiondownloaddirectory?sessionid=" + session + "&downloaddirectory=" + Uri.EscapeDataString(downloads));
            // A setter answers 200 with an empty object as Response.
            Assert.Equal((200, "{}"), (status, answer["Response"].ToString()));
            (status, answer) = Rest("GET", "/2/install/getinstalldetail?sessionid=" + session + "&id=30421");
            Assert.Equal(new[] { "gfx.exe", Path.Combine(downloads, "Intel Driver and Support Assistant") },
                new[] { (string)answer["Response"]["FileName"], (string)answer["Response"]["DownloadDirectory"] });
            (status, answer) = Rest("GET", "/2/report/reporthtml?sessionid=" + session);
            Assert.Contains("Iris Xe Graphics", (string)answer["Response"]);

            // A bad call, an unknown session and an unknown method
            Assert.Equal(400, Rest("POST", "/2/download/start?sessionid=" + session + "&ids=30421,x").Status);
            (status, answer) = Rest("GET", "/2/download/getprogress?sessionid=99999");
            // An unknown session answers 400 and names the id in Message.
            Assert.Equal((400, "unknown sessionid 99999"), (status, (string)answer["Message"]));
            // The listener has no progress route under download, so it answers 404.
            Assert.Equal(404, Rest("GET", "/2/download/progress?sessionid=" + session).Status);
        }
    }
}
