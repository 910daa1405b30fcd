namespace Analyzer
{
    internal static class BasicSystemInfo
    {
        /// <summary>
        /// Installed physical memory, in bytes.
        /// </summary>
        internal static double countPhysicalMemory()
        {
            return new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory;
        }
    }
}
