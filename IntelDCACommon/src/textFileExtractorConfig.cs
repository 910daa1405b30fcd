using System.Collections.Generic;

namespace Intel.DCA.Common
{
    /// <summary>
    /// The text files that the text extractor task reads (PolicyContent.TextExtractConfig).
    /// </summary>
    public class textFileExtractorConfig
    {
        public List<singleFileExtractorConfig> fileExtractList { get; set; } = new List<singleFileExtractorConfig>();
    }
}
