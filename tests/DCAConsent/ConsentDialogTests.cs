using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests.DCAConsent
{
    /// <summary>The consent tool started without a switch, as a user starts it: its dialog, clicked.</summary>
    public class ConsentDialogTests
    {
        [Fact]
        public void AcceptButtonSetsConsentAndClosesTheDialog()
        {
            using (var box = new Sandbox())
            {
                box.LayStub("SurSvc", "SurSvc.exe", box.InstallDir);

                // Mono's C# shell runs AcceptClicker.Run in a process of the sandbox; Run returns once the dialog closed.
                box.Run("/usr/lib/mono/4.5/csharp.exe", "-r:\"" + Path.Combine(Sandbox.BinDir, "Tests.dll") + "\" -e \"Tests.DCAConsent.AcceptClicker.Run();\"");

                Assert.Equal("1", box.RegistryValue(@"SOFTWARE\Intel\SUR\ICIP", "Consent"));
                Assert.Equal("/install", File.ReadAllText(Path.Combine(box.InstallDir, "SurSvc.log")).Trim());
            }
        }
    }

    public static class AcceptClicker
    {
        /// <summary>
        /// Runs DCAConsent.exe's own Main in an application domain of its own, whose entry assembly it then is, and
        /// clicks the dialog's Accept button once the dialog waits for input. Main sees the shell's arguments, none of
        /// which is one of its switches.
        /// </summary>
        public static void Run()
        {
            var bin = Path.GetDirectoryName(typeof(AcceptClicker).Assembly.Location);
            var domain = AppDomain.CreateDomain("DCAConsent", null, new AppDomainSetup { ApplicationBase = bin });
            domain.DoCallBack(HookAccept);
            domain.ExecuteAssembly(Path.Combine(bin, "DCAConsent.exe"));
        }

        static void HookAccept() => Application.Idle += ClickAcceptOnce;

        static void ClickAcceptOnce(object sender, EventArgs e)
        {
            Application.Idle -= ClickAcceptOnce;
            ((Button)Application.OpenForms[0].Controls["acceptButton"]).PerformClick();
        }
    }
}
