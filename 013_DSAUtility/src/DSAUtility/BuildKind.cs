using System.Reflection;
using DSAUtility.Interfaces;

namespace DSAUtility
{
    /// <summary>
    /// Tells the build kind from the configuration the assembly was built in: Debug is a dev
    /// build, Beta a beta build, any other (Release) a production build. Until SetAssembly names
    /// another assembly, this assembly decides.
    /// </summary>
    public class BuildKind : IBuildKind
    {
        private string _configuration;

        public BuildKind()
        {
            SetAssembly(typeof(BuildKind).Assembly);
        }

        public void SetAssembly(Assembly assembly)
        {
            _configuration = assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration;
        }

        public bool IsProdBuild()
        {
            return !IsBetaBuild() && !IsDevBuild();
        }

        public bool IsBetaBuild()
        {
            return _configuration == "Beta";
        }

        public bool IsDevBuild()
        {
            return _configuration == "Debug";
        }
    }
}
