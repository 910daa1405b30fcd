namespace Intel.DCA.Common
{
    /// <summary>
    /// One text file for the text extractor task: searchPath (${ProgramFiles} and ${SystemDrive} are
    /// replaced) and fileName name it; outputType "whole_file" copies it as fileIdentifier, "partial"
    /// keeps the lines that match one of the outputFiltering patterns and writes them as
    /// FILEIDENTIFIER_&lt;time&gt;.V8, scrubbed by outputBlacklist (see PrivacyFilter); encoding "ASCII"
    /// or else UTF-8.
    /// </summary>
    public class singleFileExtractorConfig
    {
        public string description { get; set; }

        public string searchPath { get; set; }

        public string searchPathRe { get; set; }

        public string fileName { get; set; }

        public string fileNameRe { get; set; }

        public string encoding { get; set; }

        public string onMultiFinds { get; set; }

        public string outputType { get; set; }

        public string fileIdentifier { get; set; }

        public string[] outputFiltering { get; set; }

        public string[][] outputBlacklist { get; set; }
    }
}
