using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Intel.DCA.Common
{
    /// <summary>
    /// Scrubs what a text extractor entry's outputBlacklist names from a line: each entry is a regular
    /// expression and, as its second item, the text that replaces its matches; without one the matches
    /// are removed.
    /// </summary>
    public class PrivacyFilter
    {
        private readonly List<KeyValuePair<Regex, string>> blacklist = new List<KeyValuePair<Regex, string>>();

        public PrivacyFilter(singleFileExtractorConfig config)
        {
            foreach (string[] entry in config.outputBlacklist ?? new string[0][])
            {
                if (entry != null && entry.Length > 0)
                {
                    blacklist.Add(new KeyValuePair<Regex, string>(new Regex(entry[0]), (entry.Length > 1) ? entry[1] : ""));
                }
            }
        }

        public string FilterText(string text)
        {
            foreach (KeyValuePair<Regex, string> entry in blacklist)
            {
                text = entry.Key.Replace(text, entry.Value);
            }
            return text;
        }
    }
}
