using System.IO;
using System.Security.AccessControl;
using DSAUtility.Interfaces;

namespace DSAUtility
{
    /// <summary>
    /// Vets paths before files are written or read there: no URI, no relative path, no link,
    /// junction or reparse point, no file with more than one hard link.
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// Callers name the one result that lets them go on in several ways; all those names have
        /// the value of Safe, whether or not the file exists yet. The other values tell why a path
        /// is refused.
        /// </summary>
        public enum PathSafetyEnum
        {
            Safe,
            s_ok = Safe,
            s_ok_download_internet_driver = Safe,
            PathIsSafe = Safe,
            NormalFile = Safe,
            FileExists = Safe,
            safeAndExists = Safe,
            InvalidPath,
            DirectoryMissing,
            SymbolicLink,
            ReparsePoint,
            HardLinks
        }

        private IFileSystem _fileSystem = new FileSystemController();

        public IFileSystem FileSystem
        {
            set { _fileSystem = value; }
        }

        /// <summary>
        /// A directory the user may choose for logs or downloads: absolute, no URI, no link, and
        /// writable; it is created when missing.
        /// </summary>
        public bool IsValidDirectory(string directory, out string reason)
        {
            reason = null;
            if (!IsValidPath(directory))
            {
                reason = $"{directory} is not an absolute local path";
                return false;
            }
            if (_fileSystem.DirectoryExists(directory))
            {
                var safety = IsDirectorySafe(directory);
                if (safety != PathSafetyEnum.Safe)
                {
                    reason = $"{directory} is not safe: {safety}";
                    return false;
                }
                if (!_fileSystem.DirectoryHasValidHandle(directory))
                {
                    reason = $"{directory} cannot be opened";
                    return false;
                }
            }
            else if (!_fileSystem.CanCreateDirectories(directory, out reason))
            {
                return false;
            }
            return _fileSystem.HasAccessPermission(directory, FileSystemRights.Write, out reason);
        }

        public PathSafetyEnum IsDirectorySafe(string directory)
        {
            if (!IsValidPath(directory))
                return PathSafetyEnum.InvalidPath;
            if (!_fileSystem.DirectoryExists(directory))
                return PathSafetyEnum.DirectoryMissing;
            if (_fileSystem.JunctionPointExists(directory) || _fileSystem.DirectoryIsSymbolicLink(directory))
                return PathSafetyEnum.SymbolicLink;
            if (_fileSystem.DirectoryHasReparsePoint(directory))
                return PathSafetyEnum.ReparsePoint;
            return PathSafetyEnum.Safe;
        }

        /// <summary>
        /// A file path is safe when its directory is, and the file is either missing or a plain
        /// file.
        /// </summary>
        public PathSafetyEnum IsFileSafe(string file)
        {
            if (!IsValidPath(file))
                return PathSafetyEnum.InvalidPath;
            var directorySafety = IsDirectorySafe(Path.GetDirectoryName(file));
            if (directorySafety != PathSafetyEnum.Safe)
                return directorySafety;
            if (!_fileSystem.FileExists(file))
                return PathSafetyEnum.Safe;
            if (_fileSystem.FileIsSymbolicLink(file))
                return PathSafetyEnum.SymbolicLink;
            if (_fileSystem.FileHasReparsePoint(file))
                return PathSafetyEnum.ReparsePoint;
            if (_fileSystem.FileHasHardLinks(file))
                return PathSafetyEnum.HardLinks;
            return PathSafetyEnum.Safe;
        }

        /// <summary>
        /// Creates the directory when missing; true when it then is safe.
        /// </summary>
        public bool CreateSafeDirectory(string directory)
        {
            if (IsValidPath(directory) && !_fileSystem.DirectoryExists(directory) && !_fileSystem.CanCreateDirectories(directory, out _))
                return false;
            return IsDirectorySafe(directory) == PathSafetyEnum.Safe;
        }

        public static bool HasHardLinks(string file)
        {
            return new FileSystemController().FileHasHardLinks(file);
        }

        private bool IsValidPath(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && !_fileSystem.IsUri(path) && _fileSystem.IsAbsolutePath(path);
        }
    }
}
