/*
 * Holds a data directory path, which the constructor stores unchecked and any caller can later
 * overwrite.
 */
namespace AnalyzerTask
{
    public class AnalyzerTask
    {
        public string DataDirectory;

        public AnalyzerTask(string datapath)
        {
            this.DataDirectory = datapath;
        }
    } // class AnalyzerTask

} // namespace AnalyzerTask
