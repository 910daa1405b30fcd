using System;

namespace DSADownloadCenter
{
    /// <summary>
    /// A document of the download center could not be loaded.
    /// </summary>
    public class DocumentLoadException : Exception
    {
        public DocumentLoadException()
        {
        }
    }
}
