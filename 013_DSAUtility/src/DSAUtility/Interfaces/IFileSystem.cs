/*
 * File-system checks on directory and file paths, covering existence, symbolic links, junctions,
 * reparse points, hard links, whether directories can be created, handles and access rights.
 */
using System.Security.AccessControl;

namespace DSAUtility.Interfaces
{
    public interface IFileSystem
    {
        bool JunctionPointExists(string path);
        bool DirectoryExists(string path);
        bool DirectoryIsSymbolicLink(string path);
        bool DirectoryHasReparsePoint(string path);
        bool FileExists(string path);
        bool FileIsSymbolicLink(string path);
        bool FileHasReparsePoint(string path);
        bool FileHasHardLinks(string path);
        bool IsUri(string directory);
        /// <summary>
        /// CanCreateDirectories and HasAccessPermission also pass back an error string through an
        /// out parameter.
        /// </summary>
        bool CanCreateDirectories(string directory, out string error);
        bool DirectoryHasValidHandle(string directory);
        bool HasAccessPermission(string directory, FileSystemRights permission, out string error);
        bool IsAbsolutePath(string directory);
    }
}
