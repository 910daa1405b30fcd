/*
 * Runs DSACore's scan in a process of its own and checks what it prints and what it leaves behind.
 * Scan lays out a fresh sandbox: the install folder, Devices.xml, the three "Test Data" files and
 * the registry values. It then writes a C# shell script that calls the named ScanFlowController
 * method and prints the operating system, one line per available software and the report path, and
 * returns the process's output. Each fact builds its own Sandbox and disposes it at the end, so
 * the tests share nothing.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.DsaCore
{
    /// <summary>
    /// The scan as the service runs it (ScanFlowController over DsaApp's singletons), in Mono's C# shell laid into an
    /// install folder beside DSACore (so SystemGather.xml and the report template are found), as a process of a
    /// sandbox. Devices come from Devices.xml in the data-source directory; OS list, records and manifests from the
    /// log directory's "Test Data"; the Windows version and product type from the sandbox's registry.
    /// </summary>
    public class ScanFlowTests
    {
        const string Devices = @"<Devices>
  <Device><DeviceId>PCI\VEN_8086&amp;DEV_9A49&amp;SUBSYS_00000000&amp;REV_01\3&amp;11583659&amp;0&amp;10</DeviceId>
    <ClassGuid>{4d36e968-e325-11ce-bfc1-08002be10318}</ClassGuid><Name>Iris Xe Graphics</Name>
    <HardwareIds><HardwareId>PCI\VEN_8086&amp;DEV_9A49&amp;SUBSYS_00000000&amp;REV_01</HardwareId></HardwareIds>
    <Drivers><Driver><Description>Iris Xe Graphics</Description><ReleaseDate>2021-01-01</ReleaseDate><InfFile>C:\Windows\INF\oem12.inf</InfFile>
      <IsOemCustomized>false</IsOemCustomized><Version>30.0.100.9999</Version><Manufacturer>Intel Corporation</Manufacturer></Driver></Drivers></Device>
  <Device><DeviceId>PCI\VEN_8086&amp;DEV_15F3&amp;SUBSYS_00000000&amp;REV_03\1</DeviceId>
    <ClassGuid>{4d36e972-e325-11ce-bfc1-08002be10318}</ClassGuid><Name>Ethernet Controller I225-V</Name>
    <HardwareIds><HardwareId>PCI\VEN_8086&amp;DEV_15F3&amp;SUBSYS_00000000&amp;REV_03</HardwareId></HardwareIds>
    <Drivers><Driver><Description>Ethernet Controller I225-V</Description><ReleaseDate>2023-05-01</ReleaseDate><InfFile>C:\Windows\INF\oem3.inf</InfFile>
      <IsOemCustomized>false</IsOemCustomized><Version>2.1.3.15</Version><Manufacturer>Intel</Manufacturer></Driver></Drivers></Device>
  <Device><DeviceId>USB\VID_046D&amp;PID_C52B\5</DeviceId><ClassGuid>{36fc9e60-c465-11cf-8056-444553540000}</ClassGuid><Name>USB Receiver</Name>
    <HardwareIds><HardwareId>USB\VID_046D&amp;PID_C52B</HardwareId></HardwareIds><Drivers /></Device>
</Devices>";

        /// <summary>
        /// The three entries differ only in Is64 and IsServer. With version 10.0 and ProductType
        /// WinNT set by Scan, the first test expects 88002, the 64-bit client entry.
        /// </summary>
        const string OsList = @"[{""Name"":""Windows 10, 64-bit*"",""EpmId"":88002,""Version"":""10.0"",""Is64"":1,""IsServer"":0},
 {""Name"":""Windows 10, 32-bit*"",""EpmId"":88001,""Version"":""10.0"",""Is64"":0,""IsServer"":0},
 {""Name"":""Windows Server 2016*"",""EpmId"":95957,""Version"":""10.0"",""Is64"":1,""IsServer"":1}]";

        // 30421 and 30500 match the graphics (newer) and network (older) devices, 30600 no device; 40000 is a program
        // found by its file version (Newtonsoft.Json.dll beside DSACore), 40001 one not installed; 30700 has no file
        // for Windows 10 64-bit.
        const string Records = @"<Records>
  <Record><RecordId>30421</RecordId><Name>Graphics Driver</Name><Version>31.0.101.4502</Version><ReleaseDate>2023-06-20</ReleaseDate>
    <Files><File><Name>gfx.exe</Name><Url>https://downloadmirror.vendor.example/30421/gfx.exe</Url><Size>1048576</Size><OSes><OS>88002</OS></OSes></File></Files></Record>
  <Record><RecordId>30500</RecordId><Name>Ethernet Driver</Name><Version>1.1.4.43</Version><ReleaseDate>2022-01-10</ReleaseDate>
    <Files><File><Name>lan.zip</Name><Url>https://downloadmirror.vendor.example/30500/lan.zip</Url><Size>4096</Size><OSes><OS>88002</OS></OSes></File></Files></Record>
  <Record><RecordId>30600</RecordId><Name>Wireless Driver</Name><Version>22.0.0.1</Version><ReleaseDate>2023-01-10</ReleaseDate>
    <Files><File><Name>wifi.exe</Name><Url>https://downloadmirror.vendor.example/30600/wifi.exe</Url><Size>4096</Size><OSes><OS>88002</OS></OSes></File></Files></Record>
  <Record><RecordId>30700</RecordId><Name>Graphics Driver 32-bit</Name><Version>31.0.101.4502</Version><ReleaseDate>2023-06-20</ReleaseDate>
    <Files><File><Name>gfx32.exe</Name><Url>https://downloadmirror.vendor.example/30700/gfx32.exe</Url><Size>4096</Size><OSes><OS>88001</OS></OSes></File></Files></Record>
  <Record><RecordId>40000</RecordId><Name>Json Tool</Name><Version>14.0.1.0</Version><ReleaseDate>2023-02-01</ReleaseDate>
    <Files><File><Name>jsontool.exe</Name><Url>https://downloadmirror.vendor.example/40000/jsontool.exe</Url><Size>4096</Size><OSes><OS>88002</OS></OSes></File></Files></Record>
  <Record><RecordId>40001</RecordId><Name>Absent Tool</Name><Version>2.0</Version><ReleaseDate>2023-02-01</ReleaseDate>
    <Files><File><Name>absent.exe</Name><Url>https://downloadmirror.vendor.example/40001/absent.exe</Url><Size>4096</Size><OSes><OS>88002</OS></OSes></File></Files></Record>
</Records>";

        /// <summary>
        /// Scan replaces %DSA_INSTALL% with the sandbox's install folder, so 40000 reads the file
        /// version of the copied Newtonsoft.Json.dll and 40001 points at a file that is never laid.
        /// 30500 lists a PCI\-prefixed signature and a bare one, both ending in a wildcard that
        /// covers DEV_15F3. 30600's DEV_2723 is on no device. 30700 repeats the graphics signature,
        /// but its only file is for 88001.
        /// </summary>
        const string Manifests = @"<Manifests>
  <Manifest><RecordId>30421</RecordId><Components><Component><Id>1</Id><Type>Graphics</Type><HardwareSignatures><HardwareSignature>VEN_8086&amp;DEV_9A49</HardwareSignature></HardwareSignatures>
    <VersionDetectionType>Registry</VersionDetectionType><Version>31.0.101.4502</Version></Component></Components></Manifest>
  <Manifest><RecordId>30500</RecordId><Components><Component><Id>1</Id><Type>LAN</Type><HardwareSignatures><HardwareSignature>PCI\VEN_8086&amp;DEV_15F*</HardwareSignature><HardwareSignature>VEN_8086&amp;DEV_15F*</HardwareSignature></HardwareSignatures>
    <VersionDetectionType>Registry</VersionDetectionType><Version>1.1.4.43</Version></Component></Components></Manifest>
  <Manifest><RecordId>30600</RecordId><Components><Component><Id>1</Id><Type>Wireless</Type><HardwareSignatures><HardwareSignature>VEN_8086&amp;DEV_2723</HardwareSignature></HardwareSignatures>
    <VersionDetectionType>Registry</VersionDetectionType></Component></Components></Manifest>
  <Manifest><RecordId>30700</RecordId><Components><Component><Id>1</Id><Type>Graphics</Type><HardwareSignatures><HardwareSignature>VEN_8086&amp;DEV_9A49</HardwareSignature></HardwareSignatures>
    <VersionDetectionType>Registry</VersionDetectionType></Component></Components></Manifest>
  <Manifest><RecordId>40000</RecordId><Components><Component><Id>1</Id><Type>Software</Type><VersionDetectionType>FileVersion</VersionDetectionType>
    <VersionDetectionQuery>%DSA_INSTALL%\Newtonsoft.Json.dll</VersionDetectionQuery><Version>14.0.1.0</Version></Component></Components></Manifest>
  <Manifest><RecordId>40001</RecordId><Components><Component><Id>1</Id><Type>Software</Type><VersionDetectionType>FileVersion</VersionDetectionType>
    <VersionDetectionQuery>%DSA_INSTALL%\absent.exe</VersionDetectionQuery></Component></Components></Manifest>
</Manifests>";

        /// <summary>
        /// Replaces the values of one LocalMachine key in the sandbox's registry folder. The key is
        /// given with forward slashes, and values is a raw XML fragment put between &lt;values&gt;
        /// tags without escaping, so a later call for the same key drops what an earlier call
        /// wrote.
        /// </summary>
        static void SetRegistry(Sandbox box, string key, string values)
        {
            File.WriteAllText(Path.Combine(box.Dir("registry", "LocalMachine", key), "values.xml"), "<values>" + values + "</values>");
        }

        /// <summary>Runs the scan statement in the sandbox and returns one line per available update and the report path.</summary>
        static string Scan(Sandbox box, string scan)
        {
            var install = box.Dir("install");
            // File.Copy without overwrite throws if a file is already there, so Scan can run only
            // once per sandbox.
            foreach (var file in new[] { "DSACore.dll", "DSAUtility.dll", "DSADownloadCenter.dll", "Newtonsoft.Json.dll", "SystemGather.xml", "SystemReportTemplate.html" })
                File.Copy(Path.Combine(Sandbox.BinDir, file), Path.Combine(install, file));
            File.Copy("/usr/lib/mono/4.5/csharp.exe", Path.Combine(install, "csharp.exe"));
            var data = box.Dir("data");
            File.WriteAllText(Path.Combine(data, "Devices.xml"), Devices);
            // "Test Data" sits under the logs folder that the script hands to Logging.Initialize.
            var testData = box.Dir("logs", "Test Data");
            File.WriteAllText(Path.Combine(testData, "os-list-dev.json"), OsList);
            File.WriteAllText(Path.Combine(testData, "GetDownloads.xml"), Records);
            // Only the manifests carry the placeholder; the other two files are written as they
            // stand.
            File.WriteAllText(Path.Combine(testData, "DSA_manifests.xml"), Manifests.Replace("%DSA_INSTALL%", install));
            // DataSourceDirectory points the scan at the data folder that holds Devices.xml.
            SetRegistry(box, "software/intel/driver and support assistant/settings", $"<value name=\"DataSourceDirectory\" type=\"string\">{data}</value>");
            // With this version and the ProductType below, the first test expects OS 88002.
            SetRegistry(box, "software/microsoft/windows nt/currentversion",
                "<value name=\"CurrentMajorVersionNumber\" type=\"int\">10</value><value name=\"CurrentMinorVersionNumber\" type=\"int\">0</value>");
            SetRegistry(box, "system/currentcontrolset/control/productoptions", "<value name=\"ProductType\" type=\"string\">WinNT</value>");
            // The report test finds this version under "Version(s) of Microsoft .NET Framework".
            SetRegistry(box, "software/microsoft/net framework setup/ndp/v4/full", "<value name=\"Version\" type=\"string\">4.8.04084</value>");

            // The script sits in the sandbox root, outside the install folder. {scan} is spliced
            // in as the method name, so callers pass "Scan" or "ScanDownloadOnly". Each software
            // line holds RecordId, Type, IsUpdate, InstalledVersion and FileName, separated by
            // single spaces, and the first test matches each line whole. Logging is initialized on
            // the sandbox's logs folder before the controller is made.
            var script = Path.Combine(box.Root, "scan.csx");
            File.WriteAllText(script, $@"DSAUtility.DsaUtility.Logging.Initialize(""{box.Dir("logs")}"");
var result = new DSACore.Controllers.Flow.ScanFlowController().{scan}(DSAUtility.UserLanguage.En);
Console.WriteLine(""OS "" + result.OperatingSystem.Id);
foreach (var s in result.AvailableSoftware) Console.WriteLine(s.RecordId + "" "" + s.Type + "" "" + s.IsUpdate + "" "" + s.InstalledVersion + "" "" + s.FileName);
Console.WriteLine(""REPORT "" + result.SystemInventoryReportPath);");
            // References DSACore, DSAUtility and DSADownloadCenter by full quoted path, then gives
            // the script. Newtonsoft.Json.dll is not referenced, but it lies in the working
            // directory, which is the install folder.
            box.Run(Path.Combine(install, "csharp.exe"), string.Join(" ", new[] { "DSACore.dll", "DSAUtility.dll", "DSADownloadCenter.dll" }.Select(dll => $"-r:\"{Path.Combine(install, dll)}\"")) + $" \"{script}\"", install);
            return box.Output;
        }

        [Fact]
        public void ScanDownloadOnlyOffersTheUpdatesThatMatchTheDevices()
        {
            using (var box = new Sandbox())
            {
                var output = Scan(box, "ScanDownloadOnly");
                Assert.Contains("OS 88002", output);
                // Keeps only lines whose record IDs start with 30 or 40, which drops the OS and
                // REPORT lines; Trim removes any trailing '\r'. Assert.Equal then compares the
                // list in order.
                var updates = output.Split('\n').Where(line => line.StartsWith("30") || line.StartsWith("40")).Select(line => line.Trim()).ToList();
                Assert.Equal(new[]
                {
                    "30421 Driver True 30.0.100.9999 gfx.exe",
                    "30500 Driver False 2.1.3.15 lan.zip",
                    "40000 Software True " + System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(Sandbox.BinDir, "Newtonsoft.Json.dll")).FileVersion + " jsontool.exe",
                }, updates);
                // Counts the lines with IsUpdate True: 30421 and 40000 give 2, and 30500 is not
                // counted.
                Assert.Equal("2", box.RegistryValue(@"software\intel\driver and support assistant\settings", "NumberUpdatesAvailable"));
                // The detection data handed to the analysis side.
                Assert.Contains("<HardwareSignature>VEN_8086&amp;DEV_9A49</HardwareSignature>",
                    File.ReadAllText(Path.Combine(box.ProgramData, "Intel", "SUR", "IDUU", "AppData", "appdata-iduu.xml")));
            }
        }

        [Fact]
        public void ScanWritesTheSystemReportWithTheMatchedDevices()
        {
            using (var box = new Sandbox())
            {
                box.LayWmi();
                var output = Scan(box, "Scan");
                // The report is written into the logs folder that was handed to
                // Logging.Initialize.
                var reportPath = Path.Combine(box.Root, "logs", "Detailed-System-Report.html");
                Assert.Contains("REPORT " + reportPath, output);
                var report = File.ReadAllText(reportPath);
                // From the registry through SystemGather.xml, and the matched drivers' devices that the inventory lacked.
                Assert.Contains("<th class=\"level1\">Version(s) of Microsoft .NET Framework</th>\n<td>4.8.04084</td>", report);
                Assert.Contains("<h3>Graphics</h3>\n<table>\n<tbody>\n<tr>\n<th class=\"level1\">Iris Xe Graphics</th>", report);
                Assert.Contains("<h3>Networking</h3>", report);
                // The network device's HardwareId appears in the report with a plain '&', as the
                // parsed XML holds it.
                Assert.Contains("<td>PCI\\VEN_8086&DEV_15F3&SUBSYS_00000000&REV_03</td>", report);
                // Record 40000 matched in the first test, yet its name stays out of the report.
                Assert.DoesNotContain("Json Tool", report);
                // The WMI stand-in's exact sizes, 16 GiB and 8 GiB, rounded once.
                Assert.Contains("<th class=\"level1\">Total Physical Memory</th>\n<td>16 GB</td>", report);
                Assert.Contains("<th class=\"level1\">Free Physical Memory</th>\n<td>8.0 GB</td>", report);
            }
        }
    }
}
