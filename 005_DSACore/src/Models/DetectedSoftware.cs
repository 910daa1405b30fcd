namespace DSACore.Models
{
    /// <summary>
    /// A download-center program found installed, with the installed version. The custom
    /// Optane/RST detection also sets Type ("Optane" or "RST"), its major version, the record
    /// that tells more about it and whether DISM must run.
    /// </summary>
    public class DetectedSoftware
    {
        public int RecordId { get; set; }
        public string Version { get; set; }
        public bool RunDism { get; set; }
        public int LearnMoreRecordId { get; set; }
        public string Type { get; set; }
        public int MajorVersion { get; set; }

        public override string ToString()
        {
            return $"{RecordId}:{Type} {Version}";
        }
    }
}
