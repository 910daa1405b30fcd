using System;
using global::DSAUtility;
using Xunit;

namespace Tests.DSAUtility
{
    /// <summary>The settings under HKLM\Software\Intel\Driver and Support Assistant\Settings, in a sandbox's Mono registry.</summary>
    public class SettingsRegistryTests
    {
        const string SettingsKey = @"Software\Intel\Driver and Support Assistant\Settings";

        [Fact]
        public void SettingsKeepTheirDefaultsAndLimits()
        {
            using (var box = new Sandbox())
            {
                var downloads = box.Dir("Downloads");
                // The first show reads an empty registry. The second follows out-of-range or
                // unparseable values, the third valid ones. The last two prints show the
                // build-gated settings before and after a production BuildKind is set.
                var output = ScriptRun.Run(box, @"
var source = new DSAUtility.SettingsSourceController();
var settings = new DSAUtility.SettingsReadController();
var prod = new DSAUtility.BuildKind();
prod.SetAssembly(typeof(object).Assembly);
Action show = () => Console.WriteLine(string.Join(""|"", settings.GetConcurrentDownloads(), settings.GetAutoCheckScanFrequency(),
    settings.GetLanguageSetting(), settings.GetNumberUpdatesAvailable(), settings.GetUserInitiatedScan(),
    settings.GetAutoCheckScanLastScan().Ticks, settings.GetDownloadDirectory() ?? ""none"", DSAUtility.Common.IsRequiredDotNetVersionInstalled()));
Action printGated = () => Console.WriteLine(string.Join(""|"", settings.GetSourceEnvironment(), settings.GetOverrideIntelDetection(), settings.GetDataSourceDirectory() ?? ""none""));
show();
source.SaveIntSetting(""ConcurrentDownloads"", 9);
source.SaveIntSetting(""AutoCheckScanFrequency"", 7);
source.SaveStringSetting(""LanguageSetting"", ""French"");
source.SaveIntSetting(""NumberUpdatesAvailable"", -2);
source.SaveStringSetting(""DownloadDirectory"", @""relative\downloads"");
show();
source.SaveIntSetting(""ConcurrentDownloads"", 5);
source.SaveIntSetting(""AutoCheckScanFrequency"", 3);
source.SaveIntSetting(""LanguageSetting"", 9);
source.SaveIntSetting(""NumberUpdatesAvailable"", 4);
source.SaveBoolSetting(""UserInitiatedScan"", true);
source.SaveDateTimeSetting(""AutoCheckScanLastScan"", new DateTime(2024, 1, 31));
source.SaveStringSetting(""DownloadDirectory"", @""" + downloads + @""");
Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@""SOFTWARE\Microsoft\Net Framework Setup\NDP\v4\Client"").SetValue(""Release"", 528040);
show();
source.SaveIntSetting(""SourceEnvironment"", 1);
source.SaveBoolSetting(""OverrideIntelDetection"", true);
source.SaveStringSetting(""DataSourceDirectory"", @""" + downloads + @""");
printGated();
settings.BuildKind = prod;
printGated();
");
                var lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // The output is passed as the message, so a failed script shows what it printed.
                Assert.True(lines.Length == 5, output);
                Assert.Equal("3|Weekly|SystemDefault|0|False|0|none|False", lines[0]);
                // Refused values read back as the defaults.
                Assert.Equal(lines[0], lines[1]);
                // LanguageSetting 9 reads as ZhCn, and the Release value seeded just before makes
                // the .NET check True.
                Assert.Equal($"5|Monthly|ZhCn|4|True|{new DateTime(2024, 1, 31).Ticks}|{downloads}|True", lines[2]);
                // Production builds ignore all three gated settings, dev builds read all three,
                // and other builds read all but DataSourceDirectory.
                Assert.Equal(Common.IsProdBuild() ? "Production|False|none" : Common.IsDevBuild() ? $"Test|True|{downloads}" : "Test|True|none", lines[3]);
                // Once a production BuildKind is set, the gated settings read as defaults in every
                // build.
                Assert.Equal("Production|False|none", lines[4]);
                Assert.Equal("5", box.RegistryValue(SettingsKey, "ConcurrentDownloads"));
            }
        }
    }
}
