extern alias BelviTecClient;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using BelviTecClient::BelviTec.Installation;
using BelviTecClient::BelviTec.ViewModels;
using BelviTecClient::DSACore;
using BelviTecClient::DSACore.Models;
using BelviTecClient::Intel.DSADownloadCenter;
using WPFLocalizeExtension.Engine;
using Xunit;

namespace Tests.BelviTec
{
    /// <summary>
    /// Jobs of the desktop client (006) that create their own DsaClient: they run in an application domain whose
    /// configuration holds the client endpoint of IDsa (as BelviTec.exe.config does) at a host of the test on a free
    /// port, which answers the IDsa operations that the jobs call and records what they send. Host and domain serve
    /// all tests. The host speaks basicHttpBinding: Mono's net.tcp listener now and then loses a connection that it
    /// accepted, and the client, which opens one for each DsaClient, then waits for its answer without end.
    /// </summary>
    public sealed class DsaClientTests : IDisposable
    {
        /// <summary>
        /// One host object serves every test and keeps its state across them. Only Calls is cleared
        /// per test; Strings and History keep what the last test set.
        /// </summary>
        static readonly DsaHost Dsa = new DsaHost();
        /// <summary>
        /// Lazy opens the host and creates the client domain once, on the first test that needs
        /// them.
        /// </summary>
        static readonly Lazy<AppDomain> Client = new Lazy<AppDomain>(HostAndClient);
        readonly Sandbox _box = new Sandbox();

        public DsaClientTests()
        {
            // Calls is cleared so each test asserts only the calls its own job made.
            Dsa.Calls.Clear();
        }

        static AppDomain HostAndClient()
        {
            // Binding port 0 lets the OS pick a free port. The listener is stopped before the host
            // opens, so the host can take the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The host endpoint and the client's config share this one address, so both sides meet
            // on it.
            var address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/DSACommunicationService/Dsa";
            listener.Stop();
            // WCF takes a service instance only when the service is marked
            // InstanceContextMode.Single, as DsaHost is.
            var host = new ServiceHost(Dsa);
            host.AddServiceEndpoint(typeof(IDsaHost), new BasicHttpBinding(), address);
            host.Open();

            var config = Path.Combine(Path.GetTempPath(), $"BelviTec-{Guid.NewGuid():N}.config");
            // The binding here must match the host's basicHttpBinding. The contract name is the
            // client's own contract, not IDsaHost.
            File.WriteAllText(config, $@"<configuration><system.serviceModel><client>
  <endpoint address=""{address}"" binding=""basicHttpBinding"" contract=""IDsa"" /></client></system.serviceModel></configuration>");
            // ApplicationBase lets the client's assemblies load from the build output.
            // ConfigurationFile is where DsaClient reads its endpoint.
            return AppDomain.CreateDomain("BelviTec", null, new AppDomainSetup { ApplicationBase = Sandbox.BinDir, ConfigurationFile = config });
        }

        [Fact]
        public void SettingsScreenLoadsTheStoredSettingsAndSavesTheChangedOnes()
        {
            Dsa.Strings["LogDirectory"] = "/logs";
            Dsa.Strings["DownloadDirectory"] = "/downloads";
            Dsa.Strings["Language"] = "fr";

            // DoCallBack runs a static method inside the client domain. The result comes back
            // through SetData/GetData as a string array.
            Client.Value.DoCallBack(ChangeAndSaveSettings);

            // The host answers null for the int setting and Weekly for the scan frequency, and the
            // screen shows them as 1 and 2. Saving writes every string setting, including the
            // unchanged ones.
            Assert.Equal(new[] { "loaded /logs, /downloads, fr, 1, 2, changed False", "saved changed False, culture de" }, (string[])Client.Value.GetData("output"));
            Assert.Equal(new[]
            {
                "SetStringSetting LogDirectory=/logs", "SetStringSetting DownloadDirectory=/downloads", "SetStringSetting Language=de",
                "SetIntSetting ConcurrentDownloads=3", "SetAutoCheckScanFrequencySetting Monthly"
            }, Dsa.Calls.Where(call => call.StartsWith("Set")));
        }

        static void ChangeAndSaveSettings()
        {
            var settings = new ProgramSettingsVM(new MainpageButtonsVM(), null);
            var loaded = $"loaded {settings.LogDirectory}, {settings.DownloadDirectory}, {settings.Language}, {settings.ConcurrentDownloads}, {settings.ScanFrequency}, changed {settings.SettingsHaveChanged}";
            settings.Language = "de";
            settings.ConcurrentDownloads = 3;
            settings.ScanFrequency = (int)AutoCheckScanFrequency.Monthly;
            settings.SaveCommand.Execute(null);
            AppDomain.CurrentDomain.SetData("output", new[] { loaded, $"saved changed {settings.SettingsHaveChanged}, culture {LocalizeDictionary.Instance.Culture.Name}" });
        }

        [Fact]
        public void InstallQueueComesFromTheHistoryAndRunsInRebootOrderSkippingCancelledDrivers()
        {
            var folder = _box.Dir("downloads");
            foreach (var file in new[] { "immediate.exe", "none.exe", "deferred.exe", "other-os.exe" })
                File.WriteAllText(Path.Combine(folder, file), "");
            // missing.exe has no file in the folder, and other-os.exe is recorded for OS 88001
            // instead of the current 88002. The expected queue holds neither.
            Dsa.History = new[] { "immediate.exe", "none.exe", "deferred.exe", "other-os.exe", "missing.exe" }.Select(file => new DriverInstallHistory
            {
                DriverId = Url(file), FileName = file, DownloadFolder = folder, ProductNameId = 7, OsId = file == "other-os.exe" ? 88001 : 88002
            }).ToArray();

            Client.Value.DoCallBack(CancelAndInstall);

            // Driver ids are file URLs, so removing the mirror prefix leaves the file name. The
            // last three lines follow reboot types None, Deferred, Immediate, and no line reports
            // a start.
            Assert.Equal(new[]
            {
                "queue immediate.exe, none.exe, deferred.exe",
                "Canceled deferred.exe",
                "Canceled ", "Canceled ", "Canceled ",
                "Canceled none.exe", "Canceled deferred.exe", "Canceled immediate.exe"
            }, ((string[])Client.Value.GetData("output")).Select(line => line.Replace(Url(""), "")));
        }

        static void CancelAndInstall()
        {
            // These updates come in a different order than the history. The queue line is expected
            // in history order.
            var updates = new[]
            {
                ("none.exe", ManifestTypesRebootType.None), ("immediate.exe", ManifestTypesRebootType.Immediate), ("other-os.exe", ManifestTypesRebootType.None),
                ("deferred.exe", ManifestTypesRebootType.Deferred), ("missing.exe", ManifestTypesRebootType.None)
            }.Select(update => new AvailableUpdate
            {
                File = new DownloadCenterFile { Url = Url(update.Item1), Name = update.Item1 },
                DownloadCenterRecord = new DownloadCenterRecord { Manifest = new Manifest { Reboot = update.Item2 } },
                InstallationInfo = new InstallationInfo()
            }).ToList();
            var output = new List<string>();
            // Disposing the controller before SetData means the output is final when the test
            // reads it.
            using (var flow = new InstallFlowController())
            {
                flow.InstallStarted += (sender, e) => output.Add("started " + e.DriverId);
                flow.InstallCompleted += (sender, e) => output.Add(e.InstallState + " " + e.DriverId);
                output.Add("queue " + string.Join(", ", flow.LoadInstallQueueFromDownloadHistory(7, updates, 88002).Select(update => update.File.Name)));
                flow.CancelInstall(Url("deferred.exe"));
                flow.CancelInstall("");
                flow.InstallDrivers(updates.Select(update => update.File.Url).ToList());
            }
            AppDomain.CurrentDomain.SetData("output", output.ToArray());
        }

        /// <summary>
        /// The driver id of an update is its file URL.
        /// </summary>
        static string Url(string file) => "https://downloadmirror.vendor.example/" + file;

        public void Dispose() => _box.Dispose();

        /// <summary>The IDsa operations that the jobs call, by their actions in the client's contract.</summary>
        [ServiceContract]
        public interface IDsaHost
        {
            /// <summary>
            /// basicHttpBinding dispatches on the SOAP action. So each action must equal the one in
            /// the client's contracts, which split these operations across ISettings,
            /// IDriverInstallHistory and ILogging.
            /// </summary>
            [OperationContract(Action = "http://tempuri.org/ISettings/GetStringSetting", ReplyAction = "http://tempuri.org/ISettings/GetStringSettingResponse")]
            string GetStringSetting(string setting);

            [OperationContract(Action = "http://tempuri.org/ISettings/GetIntSetting", ReplyAction = "http://tempuri.org/ISettings/GetIntSettingResponse")]
            int? GetIntSetting(string setting);

            [OperationContract(Action = "http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction = "http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
            AutoCheckScanFrequency GetAutoCheckScanFrequencySetting();

            [OperationContract(Action = "http://tempuri.org/ISettings/SetStringSetting", ReplyAction = "http://tempuri.org/ISettings/SetStringSettingResponse")]
            void SetStringSetting(string setting, string value);

            [OperationContract(Action = "http://tempuri.org/ISettings/SetIntSetting", ReplyAction = "http://tempuri.org/ISettings/SetIntSettingResponse")]
            void SetIntSetting(string setting, int value);

            [OperationContract(Action = "http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction = "http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
            void SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency value);

            [OperationContract(Action = "http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistory", ReplyAction = "http://tempuri.org/IDriverInstallHistory/GetVisibleDriverInstallHistoryResponse")]
            DriverInstallHistory[] GetVisibleDriverInstallHistory();

            [OperationContract(Action = "http://tempuri.org/ILogging/TraceInformation", ReplyAction = "http://tempuri.org/ILogging/TraceInformationResponse")]
            void TraceInformation(string message);

            [OperationContract(Action = "http://tempuri.org/ILogging/TraceError", ReplyAction = "http://tempuri.org/ILogging/TraceErrorResponse")]
            void TraceError(string message, bool skipAddKeyValue);
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        class DsaHost : IDsaHost
        {
            public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
            public readonly List<string> Calls = new List<string>();
            public DriverInstallHistory[] History;

            /// <summary>
            /// Only keys that a test set are answered. Any other key throws, and the client
            /// receives that as a fault.
            /// </summary>
            public string GetStringSetting(string setting) => Strings[setting];
            /// <summary>
            /// A null answer makes the screen fall back to its default, shown as 1.
            /// </summary>
            public int? GetIntSetting(string setting) => null;
            public AutoCheckScanFrequency GetAutoCheckScanFrequencySetting() => AutoCheckScanFrequency.Weekly;
            public void SetStringSetting(string setting, string value) => Calls.Add($"SetStringSetting {setting}={value}");
            public void SetIntSetting(string setting, int value) => Calls.Add($"SetIntSetting {setting}={value}");
            public void SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency value) => Calls.Add($"SetAutoCheckScanFrequencySetting {value}");
            public DriverInstallHistory[] GetVisibleDriverInstallHistory() => History;
            public void TraceInformation(string message) => Calls.Add("TraceInformation " + message);
            public void TraceError(string message, bool skipAddKeyValue) => Calls.Add("TraceError " + message);
        }
    }
}
