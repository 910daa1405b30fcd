using System.Reflection;

namespace BelviTec
{
    public class SelfVersion
    {
        /// <summary>
        /// This program's own version (its assembly version), as text.
        /// </summary>
        public static string DsaVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
