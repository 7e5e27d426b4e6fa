/*
 * Implements IFileSystem on top of long-path-capable libraries. ZetaLongPaths handles existence
 * checks, attributes and listings, and AlphaFS handles directory creation, text reading and path
 * combining. Listings are wrapped in the application's FileInfo and DirectoryInfo types, and file
 * size is supplied as a delegate. Volume checks turn any path under
 * PathConstants.LockerVolumesPath into the first folder below that root and test whether that
 * folder exists.
 */
using System;
using EvriLix.SystemBase.Abstract;
using ZetaLongPaths;
using FileInfo = EvriLix.SystemBase.Data.FileInfo;
using DirectoryInfo = EvriLix.SystemBase.Data.DirectoryInfo;
using EvriLix.Core.Extensions;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using SearchOption = System.IO.SearchOption;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Shared
{
    [AppScope(Scope.MAIN)]
    public class FileSystem : IFileSystem
    {
        private readonly IMelranexLogger _logger;

        public FileSystem(IMelranexLogger logger)
        {
            _logger = logger;
        }

        public bool FileExists(string path) => ZlpIOHelper.FileExists(path);

        public bool DirectoryExists(string path) => ZlpIOHelper.DirectoryExists(path);

        public bool PathExists(string path) => ZlpIOHelper.FileExists(path) || ZlpIOHelper.DirectoryExists(path);

        /// <summary>
        /// Reads the raw attribute bits and tests only the Directory flag; existence is not checked
        /// first.
        /// </summary>
        public bool IsDirectory(string path) => ((System.IO.FileAttributes)ZlpIOHelper.GetFileAttributes(path) & System.IO.FileAttributes.Directory) != 0;
        
        /// <summary>
        /// True when the mount-point folder derived from path exists. If the derivation fails, the
        /// empty result from GetPathToMountPoint is what gets tested.
        /// </summary>
        public bool VolumeExists(string path) => IO.DirectoryExists(GetPathToMountPoint(path));

        /// <summary>
        /// Only a file whose mount point equals volumePath, ignoring case, has its volume checked.
        /// Paths belonging to any other location are accepted as valid.
        /// </summary>
        public bool IsFilePathValidForItsVolume(string filePath, string volumePath)
        {
            if (PathsAreForSameLocker(filePath, volumePath))
            {
                return VolumeExists(filePath);
            }

            return true;
        }
        
        /// <summary>
        /// Size is handed over as a delegate rather than a value, so GetFileSize runs only if that
        /// delegate is invoked.
        /// </summary>
        public FileInfo GetFileInfo(string path) => new FileInfo(ZlpFileInfo.FromString(path), () => (long)FileSystemManagerHelper.GetFileSize(path, false));

        public DirectoryInfo GetDirectoryInfo(string path) => new DirectoryInfo(ZlpDirectoryInfo.FromString(path));

        public FileInfo[] ListFiles(string path) => ZlpIOHelper.GetFiles(path, SearchOption.TopDirectoryOnly).SelectToArray(FileSelector);

        public FileInfo[] ListFiles(string path, string pattern) => ZlpIOHelper.GetFiles(path, pattern, SearchOption.TopDirectoryOnly).SelectToArray(FileSelector);

        public DirectoryInfo[] ListDirectories(string path) => ZlpIOHelper.GetDirectories(path, SearchOption.TopDirectoryOnly).SelectToArray(DirectorySelector);

        public DirectoryInfo[] ListDirectories(string path, string pattern) => ZlpIOHelper.GetDirectories(path, pattern, SearchOption.TopDirectoryOnly).SelectToArray(DirectorySelector);

        /// <summary>
        /// Asks FileSystemManagerHelper for the size, passing whether path is a directory as its
        /// second argument.
        /// </summary>
        public long GetItemSize(string path) => (long)FileSystemManagerHelper.GetFileSize(path, IsDirectory(path));

        public void CreateDirectory(string path) => Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(path);

        public string ReadAllTextWithLongPath(string path) => Alphaleonis.Win32.Filesystem.File.ReadAllText(path);

        public string PathCombineWithLongPath(params string[] paths) => Alphaleonis.Win32.Filesystem.Path.Combine(paths);

        private static FileInfo FileSelector(ZlpFileInfo zlpFileInfo) => new FileInfo(
            zlpFileInfo,
            () => (long)FileSystemManagerHelper.GetFileSize(zlpFileInfo.OriginalPath, false)
        );

        private static DirectoryInfo DirectorySelector(ZlpDirectoryInfo zlpDirectoryInfo) => new DirectoryInfo(zlpDirectoryInfo);

        private bool PathsAreForSameLocker(string itemPath, string decryptedPath)
        {
            if (decryptedPath.EqualsIgnoringCase(GetPathToMountPoint(itemPath)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strips the volumes root plus separator and keeps the first remaining segment, then
        /// recombines it with the root. For example, root R and "R\abc\x\y.txt" give "abc" and then
        /// "R\abc". Errors are logged and produce an empty string.
        /// </summary>
        private string GetPathToMountPoint(string path)
        {
            try
            {
                var volumeFolderPath = PathConstants.LockerVolumesPath + Alphaleonis.Win32.Filesystem.Path.DirectorySeparator;
                var mountPoint = path.Replace(volumeFolderPath, string.Empty);
                var index = mountPoint.IndexOf(Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar);
                if (index != -1)
                {
                    mountPoint = mountPoint.Remove(index);
                }

                return IO.PathCombine(volumeFolderPath, mountPoint ?? "");
            }
            catch (Exception ex)
            {
                _logger.Error("Failed getting path to mount point", ex);
                return string.Empty;
            }
        }
    }
}
