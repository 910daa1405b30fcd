// Stand-in for a driver installer of the download center (an outside program, a Windows installer, not run here).
// The service helper's install starts it (under Mono a .NET program runs whatever its name, e.g. gfx.exe) with the
// manifest's command parameters; it records its start, one line a start, in DriverInstaller.log beside itself:
// its process id and its arguments, and exits with 0. It installs nothing, except when given /install=<path>
// (environment variables expanded), as a program's setup is: then it lays itself there as that program.
using System;
using System.Diagnostics;
using System.IO;

namespace DriverInstaller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DriverInstaller.log");
            File.AppendAllText(log, Process.GetCurrentProcess().Id + " " + string.Join(" ", args) + Environment.NewLine);
            foreach (var arg in args)
            {
                if (arg.StartsWith("/install="))
                {
                    File.Copy(typeof(Program).Assembly.Location, Environment.ExpandEnvironmentVariables(arg.Substring(9)), true);
                }
            }
            return 0;
        }
    }
}
