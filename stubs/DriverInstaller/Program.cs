// Stand-in for a driver installer of the download center (an outside program, a Windows installer, not run here).
// The service helper's install starts it (under Mono a .NET program runs whatever its name, e.g. gfx.exe) with the
// manifest's command parameters; it records its start, one line a start, in DriverInstaller.log beside itself:
// its process id and its arguments. It installs nothing and exits with 0.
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
            return 0;
        }
    }
}
