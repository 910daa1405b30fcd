/*
 * Runs DCAConsent.exe with a switch in a sandbox. Each test then checks the Consent value under
 * ICIP, the ICIP_RUN key, the ICIP log in the data folder, and the arguments the service program
 * received, as logged in SurSvc.log. Every test builds a new sandbox with the service program in
 * the install folder and disposes it at the end. Switches work in long, short and bare forms, and
 * when one run has two, only the first applies.
 */
using System.IO;
using Xunit;

namespace Tests.DCAConsent
{
    /// <summary>The consent tool's command line, started as a user starts it: DCAConsent.exe with a switch.</summary>
    public class ConsentSwitchTests
    {
        const string IcipKey = @"SOFTWARE\Intel\SUR\ICIP";
        const string RunKey = @"SOFTWARE\Intel\SUR\ICIP_RUN";

        static string ServiceLog(Sandbox box) => Path.Combine(box.InstallDir, "SurSvc.log");

        /// <summary>
        /// The SurSvc program laid here writes each argument it is started with into SurSvc.log, so
        /// the file's lines show the order of install and uninstall calls.
        /// </summary>
        static Sandbox WithServiceStandIn()
        {
            var box = new Sandbox();
            box.LayStub("SurSvc", "SurSvc.exe", box.InstallDir);
            return box;
        }

        [Fact]
        public void AcceptSetsConsentAndInstallsTheService()
        {
            using (var box = WithServiceStandIn())
            {
                box.Run("DCAConsent.exe", "--accept");

                Assert.Equal("1", box.RegistryValue(IcipKey, "Consent"));
                Assert.Equal("1", box.RegistryValue(RunKey, "run"));
                Assert.Contains("The consent registry is set to true.", File.ReadAllText(Path.Combine(box.DataDir, "SURV8_ICIP.log")));
                Assert.Equal("/install", File.ReadAllText(ServiceLog(box)).Trim());
            }
        }

        [Fact]
        public void DeclineAfterAcceptWithdrawsConsentAndUninstalls()
        {
            using (var box = WithServiceStandIn())
            {
                box.Run("DCAConsent.exe", "--accept");
                // Declining after accepting sets Consent to 0 and deletes the run key, and the
                // service is uninstalled after its install.
                box.Run("DCAConsent.exe", "-d");

                Assert.Equal("0", box.RegistryValue(IcipKey, "Consent"));
                Assert.False(box.RegistryKeyExists(RunKey));
                Assert.Contains("The consent registry is set to false.", File.ReadAllText(Path.Combine(box.DataDir, "SURV8_ICIP.log")));
                Assert.Equal(new[] { "/install", "/uninstall" }, File.ReadAllLines(ServiceLog(box)));
            }
        }

        [Fact]
        public void AcceptAndDeclineInOneCallApplyOnlyTheFirst()
        {
            using (var box = WithServiceStandIn())
            {
                box.Run("DCAConsent.exe", "--accept --decline");

                Assert.Equal("1", box.RegistryValue(IcipKey, "Consent"));
                Assert.Equal("/install", File.ReadAllText(ServiceLog(box)).Trim());
            }
        }

        [Fact]
        public void QuietWithdrawsOnlyAConsentThatIsSet()
        {
            using (var box = WithServiceStandIn())
            {
                // Quiet with no consent set leaves Consent absent and starts no service, yet it
                // still writes the ICIP log.
                box.Run("DCAConsent.exe", "quiet");

                Assert.Null(box.RegistryValue(IcipKey, "Consent"));
                Assert.False(File.Exists(ServiceLog(box)));
                Assert.True(File.Exists(Path.Combine(box.DataDir, "SURV8_ICIP.log")));

                box.Run("DCAConsent.exe", "accept");
                // Once consent is set, "q" withdraws it just as -d does.
                box.Run("DCAConsent.exe", "q");

                Assert.Equal("0", box.RegistryValue(IcipKey, "Consent"));
                Assert.False(box.RegistryKeyExists(RunKey));
                Assert.Equal(new[] { "/install", "/uninstall" }, File.ReadAllLines(ServiceLog(box)));
            }
        }
    }
}
