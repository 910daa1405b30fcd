using System.IO;

namespace Tests.DSAUtility
{
    /// <summary>
    /// Runs C# statements against the built DSAUtility and DSADownloadCenter in Mono's C# shell, as
    /// a process of the sandbox (its own registry, ProgramData, MONO_IOMAP), and returns what it printed.
    /// </summary>
    static class ScriptRun
    {
        public static string Run(Sandbox box, string statements)
        {
            var script = Path.Combine(box.Root, "script.csx");
            File.WriteAllText(script, statements);
            box.Run("/usr/lib/mono/4.5/csharp.exe",
                $"-r:\"{Path.Combine(Sandbox.BinDir, "DSAUtility.dll")}\" -r:\"{Path.Combine(Sandbox.BinDir, "DSADownloadCenter.dll")}\" \"{script}\"");
            return box.Output;
        }
    }
}
