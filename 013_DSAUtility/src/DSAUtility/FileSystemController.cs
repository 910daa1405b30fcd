/*
 * Answers file-system questions for IFileSystem through System.IO, and hard-link counts through
 * Mono.Posix. Each method is an independent probe with no shared state, so calls can come in any
 * order. The creation, handle and permission probes touch the disk and turn any exception into
 * false, plus an error message where the method offers one.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using DSAUtility.Interfaces;

namespace DSAUtility
{
    /// <summary>
    /// The file system as FileHelper sees it. Symbolic links and junctions carry the ReparsePoint
    /// attribute; the hard-link count comes from the file's status.
    /// </summary>
    public class FileSystemController : IFileSystem
    {
        /// <summary>
        /// Gives the same answer as DirectoryIsSymbolicLink: any reparse point on the directory
        /// counts, so a junction and a directory symbolic link are not told apart.
        /// </summary>
        public bool JunctionPointExists(string path)
        {
            return DirectoryHasReparsePoint(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool DirectoryIsSymbolicLink(string path)
        {
            return DirectoryHasReparsePoint(path);
        }

        public bool DirectoryHasReparsePoint(string path)
        {
            return new DirectoryInfo(path).Attributes.HasFlag(FileAttributes.ReparsePoint);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool FileIsSymbolicLink(string path)
        {
            return FileHasReparsePoint(path);
        }

        public bool FileHasReparsePoint(string path)
        {
            return new FileInfo(path).Attributes.HasFlag(FileAttributes.ReparsePoint);
        }

        /// <summary>
        /// LinkCount counts the names of the file. A file with one name has 1, so only a second
        /// hard link (count 2 or more) gives true. On Windows the separator replacement changes
        /// nothing; elsewhere "a\b" becomes "a/b".
        /// </summary>
        public bool FileHasHardLinks(string path)
        {
            // Mono.Posix takes the path as given, without MONO_IOMAP's mapping of Windows separators
            return new Mono.Unix.UnixFileInfo(path.Replace('\\', Path.DirectorySeparatorChar)).LinkCount > 1;
        }

        public bool IsUri(string directory)
        {
            return Uri.TryCreate(directory, UriKind.Absolute, out var uri) && !uri.IsFile;
        }

        /// <summary>
        /// Probes by really creating the directory, parents included, and an existing directory
        /// also succeeds. error stays null on success and holds the exception message otherwise.
        /// </summary>
        public bool CanCreateDirectories(string directory, out string error)
        {
            error = null;
            try
            {
                Directory.CreateDirectory(directory);
                return true;
            }
            catch (Exception ex)
            {
                error = $"{directory} cannot be created: {ex.Message}";
                return false;
            }
        }

        public bool DirectoryHasValidHandle(string directory)
        {
            try
            {
                // Any pulls at most one entry, so an empty directory still counts as valid. Only a
                // failure to open the listing, such as a missing path or missing rights, gives
                // false.
                Directory.EnumerateFileSystemEntries(directory).Any();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Write rights are tried by creating a file that is deleted on close; other rights need
        /// the directory to be listed.
        /// </summary>
        public bool HasAccessPermission(string directory, FileSystemRights permission, out string error)
        {
            error = null;
            try
            {
                if ((permission & FileSystemRights.Write) != 0)
                {
                    // Any write bit in permission leads here. A random name avoids an existing
                    // file, and DeleteOnClose removes the file when the empty using block closes
                    // it.
                    using (File.Create(Path.Combine(directory, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                    {
                    }
                }
                else
                {
                    Directory.EnumerateFileSystemEntries(directory).Any();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = $"No {permission} access to {directory}: {ex.Message}";
                return false;
            }
        }

        public bool IsAbsolutePath(string directory)
        {
            return Path.IsPathRooted(directory);
        }
    }
}
