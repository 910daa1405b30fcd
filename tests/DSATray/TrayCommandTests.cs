using System;
using System.IO;
using System.Threading;
using Tests.DSAUtility;
using Xunit;

namespace Tests.DSATray
{
    /// <summary>
    /// The tray's commands that name no WPF type, run by Mono's C# shell in a process of a sandbox (its own
    /// registry and PATH). The tray itself (WPF) does not run under Mono.
    /// </summary>
    public class TrayCommandTests
    {
        const string Page = "https://www.vendor.example/content/www/us/en/support/";

        [Fact]
        public void CheckForDriversOpensTheProductionPageOnlyInProductionBuilds()
        {
            using (var box = new Sandbox())
            {
                // The browser stand-in, laid on the PATH under each page's URL.
                var browser = box.Dir("browser");
                // Each page's URL, read as a path below the browser folder, names a copy of the
                // stub, so whichever page is started gets written to browser.log.
                var pages = box.Dir("browser", "https:", "www.vendor.example", "content", "www", "us", "en", "support");
                foreach (var page in new[] { "dsa.html", "dsa-beta.html" })
                    File.Move(box.LayStub("Browser", "browser", pages), Path.Combine(pages, page));
                // The script waits for the first log entry before switching to the beta kind, so
                // the two pages are logged in a fixed order. A BuildKind given the core library's
                // assembly behaves as a production build.
                ScriptRun.Run(box, Script(@"
class Beta : DSAUtility.Interfaces.IBuildKind
{
    public void SetAssembly(System.Reflection.Assembly assembly) { }
    public bool IsProdBuild() { return false; }
    public bool IsBetaBuild() { return true; }
    public bool IsDevBuild() { return false; }
}
Environment.SetEnvironmentVariable(""PATH"", @""" + browser + @":"" + Environment.GetEnvironmentVariable(""PATH""));
var check = (System.Windows.Input.ICommand)Activator.CreateInstance(typeof(DSATray.RegistryHelper).Assembly.GetType(""DSATray.CheckForDriversCommand""), true);
var prod = new DSAUtility.BuildKind();
prod.SetAssembly(typeof(object).Assembly);
DSAUtility.Common.BuildKind = prod;
check.Execute(null);
while (!System.IO.File.Exists(@""" + Path.Combine(browser, "browser.log") + @""")) System.Threading.Thread.Sleep(50);
DSAUtility.Common.BuildKind = new Beta();
check.Execute(null);
"));
                Assert.Equal(new[] { Page + "dsa.html", Page + "dsa-beta.html" }, Lines(Path.Combine(browser, "browser.log"), 2));
            }
        }

        [Fact]
        public void OptInToolIsOfferedAndStartedOnlyWhenRegistered()
        {
            using (var box = new Sandbox())
            {
                var tool = Path.Combine(box.Root, "optin-tool");
                // The tool appends "started" to a file named after itself plus ".log"; chmod makes
                // it runnable.
                File.WriteAllText(tool, "#!/bin/sh\necho started >> \"$0.log\"\n");
                System.Diagnostics.Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
                // IsDcaAvailable is printed before and after the CLSID's open command is written;
                // the command's default value is the tool's path.
                var output = ScriptRun.Run(box, Script(@"
var optIn = new DSATray.DcaToggleOptInCommand();
Console.WriteLine(DSATray.RegistryHelper.IsDcaAvailable());
var command = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@""CLSID\{FF0BBA15-4D9C-4C29-BBD9-1B8F3C65B85E}\Shell\Open\Command"");
command.SetValue(null, @""" + tool + @""");
Console.WriteLine(DSATray.RegistryHelper.IsDcaAvailable());
optIn.Execute(null);
"));
                // Mono's Console.WriteLine ends lines with "\n" here.
                Assert.Equal("False\nTrue\n", output);
                Assert.Equal(new[] { "started" }, Lines(tool + ".log", 1));
            }
        }

        static string Script(string statements) =>
            "LoadAssembly(@\"" + Path.Combine(Sandbox.BinDir, "DSATray.exe") + "\");\n" + statements;

        /// <summary>The lines of a file that started programs write, once it holds the count expected (or after 10 s).</summary>
        static string[] Lines(string file, int count)
        {
            // Polls every 100 ms, 100 times at most, because the started programs write
            // asynchronously.
            for (var i = 0; i < 100 && !(File.Exists(file) && File.ReadAllLines(file).Length >= count); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }
    }
}
