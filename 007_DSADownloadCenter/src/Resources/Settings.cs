namespace DSADownloadCenter.Resources
{
    /// <summary>
    /// Base URLs of the download-center hosts per environment ("{Host}{Environment}BaseUrl") and
    /// the API paths put after them.
    /// </summary>
    public static class Settings
    {
        public const string DownloadCenterDevelopmentBaseUrl = "https://downloadcenter-dev.example";
        public const string DownloadCenterTestBaseUrl = "https://downloadcenter-tst.example";
        public const string DownloadCenterProductionBaseUrl = "https://downloadcenter.example";

        public const string DownloadCenterDevelopmentBaseApi = "/idsa/api";
        public const string DownloadCenterTestBaseApi = "/idsa/api";
        public const string DownloadCenterProductionBaseApi = "/idsa/api";

        public const string DownloadCenterMirrorDevelopmentBaseUrl = "https://dcmirror-tst.vendor.example";
        public const string DownloadCenterMirrorTestBaseUrl = "https://dcmirror-tst.vendor.example";
        public const string DownloadCenterMirrorProductionBaseUrl = "https://downloadmirror.vendor.example";

        public const string DownloadCenterAdminDevelopmentBaseUrl = "https://downloadcenteradmin-dev.example";
        public const string DownloadCenterAdminTestBaseUrl = "https://downloadcenteradmin-tst.example";
        public const string DownloadCenterAdminProductionBaseUrl = "https://downloadcenteradmin.example";

        /// <summary>{0}: the record id.</summary>
        public const string DownloadCenterAdminRecordApi = "/Api/{0}";
        /// <summary>{0}: the absolute path of the file on the mirror.</summary>
        public const string DownloadCenterAdminFileApi = "/Api/File{0}";
    }
}
