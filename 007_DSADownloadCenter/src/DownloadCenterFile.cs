using System.Collections.Generic;
using System.IO;

namespace DSADownloadCenter
{
    public class DownloadCenterFile
    {
        public enum FileExtensionType
        {
            Other,
            ExecutableInstaller,
            ZipArchive
        }

        public string Name { get; set; }
        public string Url { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// MD5 of the file, lower-case hex.
        /// </summary>
        public string Hash { get; set; }
        /// <summary>
        /// The operating systems the file is for.
        /// </summary>
        public List<DownloadCenterTypes.OperatingSystem> OSes { get; set; } = new List<DownloadCenterTypes.OperatingSystem>();

        /// <summary>
        /// .exe and .msi are installers, .zip an archive.
        /// </summary>
        public FileExtensionType FileExtension
        {
            get
            {
                switch (Path.GetExtension(Name ?? "").ToLowerInvariant())
                {
                    case ".exe":
                    case ".msi":
                        return FileExtensionType.ExecutableInstaller;
                    case ".zip":
                        return FileExtensionType.ZipArchive;
                    default:
                        return FileExtensionType.Other;
                }
            }
        }
    }
}
