// Stands in for the SymbolicLinkSupport NuGet package (its FileInfo.IsSymbolicLink() extension),
// which the package feed does not serve. DSACore compiles this file.
using System.IO;
using DSAUtility;

namespace SymbolicLinkSupport
{
    public static class FileInfoExtensions
    {
        /// <summary>
        /// True when the file is a symbolic link (a reparse point on Windows).
        /// </summary>
        public static bool IsSymbolicLink(this FileInfo fileInfo)
        {
            return new FileSystemController().FileIsSymbolicLink(fileInfo.FullName);
        }
    }
}
