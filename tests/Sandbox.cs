using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A run folder of the test's own: registry, Windows folders and the process starts that a user's start command
    /// would make, with the environment the README names.
    /// </summary>
    public class Sandbox : IDisposable
    {
        public readonly string Root;
        public readonly string Registry;
        public readonly string ProgramData;
        public readonly string SystemDrive;

        public Sandbox()
        {
            Root = Path.Combine(Path.GetTempPath(), "dca-tests", Guid.NewGuid().ToString("N"));
            Registry = Dir("registry");
            ProgramData = Dir("ProgramData");
            SystemDrive = Dir("drive");
        }

        public static string RepoRoot
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static string BinDir => AppDomain.CurrentDomain.BaseDirectory;

        public string Dir(params string[] parts)
        {
            var path = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The install folder of the collector, as Intel.DCA.Config.Folders.DefaultInstallPathStr names it.</summary>
        public string InstallDir => Dir("drive", "Program Files", "Intel", "SUR", "QUEENCREEK");

        public string DataDir => Dir("ProgramData", "Intel", "SUR", "QUEENCREEK", "intermediate_data");

        /// <summary>Copies a stand-in from stubs/ into a folder of the sandbox.</summary>
        public string LayStub(string stub, string file, string targetDir)
        {
            var target = Path.Combine(targetDir, file);
            File.Copy(Path.Combine(RepoRoot, "stubs", stub, file), target, true);
            Process.Start("chmod", "+x \"" + target + "\"").WaitForExit();
            return target;
        }

        string wmiInstances;

        /// <summary>
        /// Lays the WMI stand-in for the programs that Run starts, as the README does: its assembly on MONO_PATH and a copy of
        /// its example instances named by WMI_INSTANCES. Returns the path of that copy.
        /// </summary>
        public string LayWmi()
        {
            wmiInstances = Path.Combine(Root, "Instances.xml");
            File.Copy(Path.Combine(RepoRoot, "stubs", "WMI", "Instances.xml"), wmiInstances, true);
            return wmiInstances;
        }

        /// <summary>Starts a built program under Mono in the sandbox and waits for it; returns its exit code.</summary>
        public int Run(string exe, string args, string workDir = null, int timeoutMs = 60000)
        {
            var psi = new ProcessStartInfo("mono", "--debug \"" + Path.Combine(BinDir, exe) + "\" " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = workDir ?? Root,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            psi.EnvironmentVariables["ProgramData"] = ProgramData;
            psi.EnvironmentVariables["SystemDrive"] = SystemDrive;
            if (wmiInstances != null)
            {
                psi.EnvironmentVariables["MONO_PATH"] = Path.Combine(RepoRoot, "stubs", "WMI", "bin", Path.GetFileName(BinDir.TrimEnd('/')));
                psi.EnvironmentVariables["WMI_INSTANCES"] = wmiInstances;
            }
            using (var p = Process.Start(psi))
            {
                Output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(exe + " " + args); }
                return p.ExitCode;
            }
        }

        public string Output { get; private set; }

        /// <summary>Reads a value from Mono's file-backed registry of this sandbox (HKLM), or null.</summary>
        public string RegistryValue(string key, string name)
        {
            var file = Path.Combine(Registry, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            if (!File.Exists(file)) return null;
            var doc = System.Xml.Linq.XDocument.Load(file);
            foreach (var v in doc.Root.Elements("value"))
                if ((string)v.Attribute("name") == name) return v.Value;
            return null;
        }

        public bool RegistryKeyExists(string key) =>
            Directory.Exists(Path.Combine(Registry, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/')));

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }
}
