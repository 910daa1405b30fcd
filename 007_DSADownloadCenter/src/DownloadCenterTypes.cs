namespace DSADownloadCenter
{
    /// <summary>
    /// Enums of the download center; the operating-system values are its ids.
    /// </summary>
    public static class DownloadCenterTypes
    {
        /// <summary>
        /// With a Development, Test or Production environment, a host names a base URL in
        /// Resources.Settings.
        /// </summary>
        public enum Host
        {
            DownloadCenter,
            DownloadCenterMirror,
            DownloadCenterAdmin
        }

        /// <summary>
        /// DSACore picks its own hosts by Dev, Pilot or else production, and its manifests by Test.
        /// </summary>
        public enum Environment
        {
            Production,
            Test,
            Development,
            Dev,
            Pilot,
            Staging
        }

        /// <summary>
        /// The values are fixed ids in no order; compare only by equality.
        /// </summary>
        public enum OperatingSystem
        {
            Unknown = 0,
            WindowsVista_32bit = 42031,
            WindowsVista_64bit = 42016,
            Windows7_32bit = 42655,
            Windows7_64bit = 42656,
            Windows8_32bit = 66975,
            Windows8_64bit = 66976,
            Windows81_32bit = 75237,
            Windows81_64bit = 75941,
            Windows10_32bit = 88001,
            Windows10_64bit = 88002,
            WindowsServer2008R2 = 66857,
            WindowsServer2012 = 78186,
            WindowsServer2012R2 = 77654,
            WindowsServer2016 = 95957
        }
    }
}
