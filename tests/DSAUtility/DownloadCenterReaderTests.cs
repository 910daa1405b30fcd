using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DSADownloadCenter;
using global::DSAUtility;
using Xunit;

namespace Tests.DSAUtility
{
    /// <summary>Download-center records and manifests as DSACore reads them, from the network or from test-data files.</summary>
    public class DownloadCenterReaderTests
    {
        /// <summary>
        /// The second file has no Hash and lists only one OS.
        /// </summary>
        const string Records = @"<Records>
  <Record>
    <RecordId>30421</RecordId>
    <Name>Graphics Driver</Name>
    <Version>31.0.101.4502</Version>
    <ReleaseDate>2023-06-20</ReleaseDate>
    <Files>
      <File><Name>gfx_win_101.4502.exe</Name><Url>https://downloadmirror.vendor.example/30421/gfx_win_101.4502.exe</Url>
        <Size>1048576</Size><Hash>0cc175b9c0f1b6a831c399e269772661</Hash><OSes><OS>88002</OS><OS>88001</OS></OSes></File>
      <File><Name>gfx_win_101.4502.zip</Name><Url>https://downloadmirror.vendor.example/30421/gfx_win_101.4502.zip</Url>
        <Size>2048</Size><OSes><OS>88002</OS></OSes></File>
    </Files>
  </Record>
</Records>";

        /// <summary>
        /// Component 2 gives its type as a number and its detection type in lower case. The reader
        /// accepts both, as Bios and Service.
        /// </summary>
        const string Manifests = @"<Manifests>
  <Manifest>
    <RecordId>30421</RecordId>
    <OnlyForIntelSystems>true</OnlyForIntelSystems>
    <Reboot>deferred</Reboot>
    <CommandParameters>-s</CommandParameters>
    <ExcludedFiles><File>gfx_win_101.4502.zip</File></ExcludedFiles>
    <Components>
      <Component>
        <Id>1</Id><Type>Graphics</Type>
        <HardwareSignatures><HardwareSignature>PCI\VEN_8086&amp;DEV_9A49</HardwareSignature><HardwareSignature>PCI\VEN_8086&amp;DEV_46A[0-9A-F]</HardwareSignature></HardwareSignatures>
        <VersionDetectionType>Registry</VersionDetectionType><VersionDisplayMask>xx.x.xxx.xxxx</VersionDisplayMask><Version>31.0.101.4502</Version>
        <OsOverrides><OS>88002</OS></OsOverrides>
      </Component>
      <Component><Id>2</Id><Type>2</Type><VersionDetectionType>service</VersionDetectionType><VersionDetectionQuery>RST</VersionDetectionQuery></Component>
    </Components>
  </Manifest>
</Manifests>";

        static XmlNode First(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            // XmlDocument drops whitespace-only text when it loads, so FirstChild is the first
            // Record or Manifest element.
            return document.DocumentElement.FirstChild;
        }

        [Fact]
        public void ReadsARecordWithItsFiles()
        {
            var errors = new List<string>();
            var record = new DownloadCenterRecordController().ReadDownloadCenterRecordFromXml(First(Records), errors);

            Assert.Empty(errors);
            Assert.Equal(30421, record.RecordId);
            Assert.Equal("Graphics Driver", record.Name);
            Assert.Equal(new DateTime(2023, 6, 20), record.ReleaseDate);
            // There is no FileDate element, so none is read.
            Assert.Null(record.FileDate);
            Assert.Equal(new[] { 1048576L, 2048L }, record.Files.Select(f => f.Size));
            Assert.Equal("0cc175b9c0f1b6a831c399e269772661", record.Files[0].Hash);
            Assert.Equal(new[] { 88002, 88001 }, record.Files[0].OSes.Cast<int>());
            // The extension type comes from the file name: .exe maps to ExecutableInstaller and
            // .zip to ZipArchive.
            Assert.Equal(DownloadCenterFile.FileExtensionType.ExecutableInstaller, record.Files[0].FileExtension);
            Assert.Equal(DownloadCenterFile.FileExtensionType.ZipArchive, record.Files[1].FileExtension);
        }

        /// <summary>
        /// A missing id, a size that is not a number, or a date that cannot be parsed each drops
        /// the whole record and adds at least one error.
        /// </summary>
        [Theory]
        [InlineData("<Record><Name>No id</Name></Record>")]
        [InlineData("<Record><RecordId>7</RecordId><Files><File><Size>big</Size></File></Files></Record>")]
        [InlineData("<Record><RecordId>7</RecordId><ReleaseDate>yesterday</ReleaseDate></Record>")]
        public void ARecordWithABadValueIsNotRead(string xml)
        {
            var errors = new List<string>();
            Assert.Null(new DownloadCenterRecordController().ReadDownloadCenterRecordFromXml(First("<Records>" + xml + "</Records>"), errors));
            Assert.NotEmpty(errors);
        }

        [Fact]
        public void ReadsAManifestWithItsComponents()
        {
            var errors = new List<string>();
            var manifest = new ManifestController().ReadManifestFromXml(First(Manifests), errors);

            Assert.Empty(errors);
            Assert.Equal(30421, manifest.RecordId);
            Assert.True(manifest.OnlyForIntelSystems);
            Assert.Equal(ManifestTypes.RebootType.Deferred, manifest.Reboot);
            Assert.Equal(new[] { "gfx_win_101.4502.zip" }, manifest.ExcludedFiles);
            var graphics = manifest.Components[0];
            Assert.Equal(ManifestTypes.ComponentType.Graphics, graphics.Type);
            // "&amp;" is read as "&", and the bracket pattern is kept exactly as written.
            Assert.Equal(new[] { @"PCI\VEN_8086&DEV_9A49", @"PCI\VEN_8086&DEV_46A[0-9A-F]" }, graphics.HardwareSignatures);
            Assert.Empty(graphics.CompatibleHardwareSignatures);
            Assert.Equal(ManifestTypes.DetectionType.Registry, graphics.VersionDetectionType);
            Assert.Equal("xx.x.xxx.xxxx", graphics.VersionDisplayMask);
            // OS id 88002 maps to Windows10_64bit.
            Assert.Equal(DownloadCenterTypes.OperatingSystem.Windows10_64bit, Assert.Single(graphics.OsOverrides));
            Assert.Equal(ManifestTypes.ComponentType.Bios, manifest.Components[1].Type);
            Assert.Equal(ManifestTypes.DetectionType.Service, manifest.Components[1].VersionDetectionType);
        }

        [Fact]
        public void AManifestWithAnUnknownComponentTypeIsNotRead()
        {
            var errors = new List<string>();
            Assert.Null(new ManifestController().ReadManifestFromXml(First("<Manifests><Manifest><RecordId>7</RecordId><Components><Component><Type>Printer</Type></Component></Components></Manifest></Manifests>"), errors));
            Assert.Contains("Type has a bad value: Printer", errors);
        }

        [Fact]
        public void NonProductionBuildsReadTestDataFilesInPlaceOfTheNetwork()
        {
            using (var box = new Sandbox())
            {
                var logs = box.Dir("logs");
                // Test-data files live in "Test Data" below the log directory passed to
                // Logging.Initialize.
                File.WriteAllText(Path.Combine(box.Dir("logs", "Test Data"), "GetDownloads.xml"), Records);
                File.WriteAllText(Path.Combine(logs, "Test Data", "os-list-dev.json"), "[{\"EpmId\":88002}]");

                var output = ScriptRun.Run(box, @"
DSAUtility.DsaUtility.Logging.Initialize(@""" + logs + @""");
var records = DSAUtility.DsaUtility.Download.DownloadXml(new Uri(""https://downloadcenter.example/idsa/api/v1/GetDownloads/?osid=88002"")).Result;
var record = new DSADownloadCenter.DownloadCenterRecordController().ReadDownloadCenterRecordFromXml(records.DocumentElement.FirstChild, new List<string>());
Console.WriteLine(""record "" + record.RecordId + "" "" + record.Files.Count);
Console.WriteLine(""json "" + DSAUtility.DsaUtility.Download.Download(new Uri(""https://staging.vendor.example/dsa/config/os-list-dev.json?638400000000000000"")).Result);
");
                // Production builds must ignore test-data files, so only the absent record is
                // checked there.
                if (Common.IsProdBuild())
                {
                    Assert.DoesNotContain("record 30421", output);
                    return;
                }
                Assert.Contains("record 30421 2", output);
                Assert.Contains("json [{\"EpmId\":88002}]", output);
                // Non-production builds log each test-data file they use in place of a download.
                Assert.Contains("Test data file", File.ReadAllText(Path.Combine(logs, "DSAService.log")));
            }
        }
    }
}
