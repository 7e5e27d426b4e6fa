/*
 * Base type for file and folder items, holding a path, an optional parent and lazily derived name
 * and extension. File operations such as import, content listing and sizing go through
 * FileSystemManager. It also rebuilds a locker path from an item and reads timestamps straight
 * from the native find data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvriLix.Core.WinApi.APIWrapper;
using EvriLix.Data.Defaults;
using Win32Path = Alphaleonis.Win32.Filesystem.Path;
using SearchOption = System.IO.SearchOption;


using EvriLix.FileSystem.Interfaces;
using EvriLix.SharedLib;
using ZetaLongPaths;

namespace EvriLix.FileSystem.Structure
{
    public abstract class FileStructureItem
    {
        /// <summary>
        /// Name and extension are computed on first access, so bad-path errors surface when Name or
        /// Extension is read, not at construction.
        /// </summary>
        private readonly Lazy<string> _name;
        private readonly Lazy<string> _extension;

        protected FileStructureItem(string path, FileStructureItem parent)
        {
            Path = path;
            Parent = parent;
            HasParent = Parent != null;
            _name = new Lazy<string>(() => GetNameFromPath(Path));
            _extension = new Lazy<string>(() => GetExtensionFromPath(Path));
        }

        public string Name => _name.Value;

        public string Extension => _extension.Value;
        public string Path { get; }
        public FileStructureItem Parent { get; }
        public bool HasParent { get; }
        /// <summary>
        /// Every subclass except File counts as a container.
        /// </summary>
        public virtual bool IsContainer => !(this is File);

        public abstract bool Exists();

        /// <summary>
        /// Strips the volumes directory prefix and keeps the first remaining segment as the volume
        /// id: LockerVolumesPath\abc\docs\x.txt gives "abc", then checks that LockerVolumesPath\abc
        /// exists.
        /// </summary>
        public virtual bool VolumeExists()
        {
            var volumesDirectory = Constants.LockerVolumesPath + Win32Path.DirectorySeparator;
            var volumeId = Path.Replace(volumesDirectory, string.Empty);
            if (volumeId.Contains(Win32Path.DirectorySeparator))
            {
                volumeId = volumeId.Remove(volumeId.IndexOf(Win32Path.DirectorySeparator));
            }

            return IO.DirectoryExists(IO.PathCombine(volumesDirectory, volumeId));
        }

        public abstract Task<FileStructureResult> Rename(string newName);

        /// <summary>
        /// Returns false without importing when the destination is missing; exceptions from the
        /// import propagate unchanged.
        /// </summary>
        public virtual async Task<bool> Import(Folder destination, bool moving,
            IFileSystemOperationProgressHandler handler = null)
        {
            try
            {
                if (destination.Exists())
                {
                    await FileSystemManager.Import(this, destination, moving, handler);
                    return true;
                }

                return false;
            }

            catch
            {
                throw;
            }
        }

        public virtual Task<IEnumerable<ZlpFileInfo>> GetFileInfo()
        {
            return Task.FromResult(FileSystemManager.GetFileInfo(this));
        }

        public virtual async Task<IEnumerable<IZlpFileSystemInfo>> GetContentAsync(SearchOption option)
        {
            return await FileSystemManager.GetContentAsync(this, option);
        }

        public virtual IEnumerable<IZlpFileSystemInfo> GetContent(SearchOption option)
        {
            return FileSystemManager.GetContent(this, option);
        }

        public virtual long GetItemSize()
        {
            return FileSystemManager.GetFileSize(this);
        }

        public abstract IEnumerable<FileStructureItem> Contents();
        public abstract bool IsImage();

        private static string GetExtensionFromPath(string path)
        {
            try
            {
                return IO.GetExtension(path);
            }
            catch (ArgumentException e)
            {
                throw new LockerIOException(e);
            }
        }

        /// <summary>
        /// Argument errors become LockerIOException; an over-long path falls back to the text after
        /// the last backslash, rethrowing the original exception if that text is empty.
        /// </summary>
        private static string GetNameFromPath(string path)
        {
            try
            {
                return IO.GetFullFileName(path);
            }
            catch (ArgumentException e)
            {
                throw new LockerIOException(e);
            }
            catch (PathTooLongException)
            {
                var dumbFile = TryDumbGetFileFromPath(path);
                if (string.IsNullOrEmpty(dumbFile)) throw;
                return dumbFile;
            }
        }

        private static string TryDumbGetFileFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            // For "C:\a\b.txt" the last backslash precedes "b.txt", which is returned; a trailing
            // backslash yields an empty string, so the caller rethrows.
            var index = path.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase);
            if (index == -1)
                return path;

            if (index == path.Length)
                return string.Empty;
            return path.Substring(index + 1);
        }

        protected void ThrowIfNotExists()
        {
            if (!Exists())
            {
                throw new LockerIOException("Path " + Path + " does not exists.");
            }
        }

        /// <summary>
        /// Joins the parent's original path with the directory's name.
        /// </summary>
        private static string GetLockerFromDirectoryPath(string dirPath)
        {
            var directoryInfo = ZlpDirectoryInfo.FromString(dirPath);
            return IO.PathCombine(directoryInfo.Parent.OriginalPath, directoryInfo.Name);
        }

        /// <summary>
        /// Drops the extension: "C:\x\Notes.txt" gives "C:\x\Notes".
        /// </summary>
        private static string GetLockerFromFilePath(string filePath)
        {
            var fileInfo = ZlpFileInfo.FromString(filePath);
            return IO.PathCombine(fileInfo.DirectoryName, fileInfo.NameWithoutExtension);
        }

        public static string LockerNameFromItem(FileStructureItem item)
        {
            if (!item.IsContainer) return GetLockerFromFilePath(item.Path);
            return GetLockerFromDirectoryPath(item.Path);
        }

        public DateTime? GetFileModifiedDate()
        {
            try
            {
                // FILETIME is converted to local time; dates at or before UNIX_EPOCH become null.
                // A null from GetFileData throws here and is caught, also giving null.
                var date = DateTime.FromFileTime(GetFileData().LastWriteTime.ToInt64());
                return date > Constants.UNIX_EPOCH ? date : default(DateTime?);
            }
            catch
            {
                return null;
            }
        }

        public DateTime? GetFileCreationDate()
        {
            try
            {
                var date = DateTime.FromFileTime(GetFileData().CreationTime.ToInt64());
                return date >  Constants.UNIX_EPOCH ? date : default(DateTime?);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The find handle is closed in finally on every path; any exception makes the method
        /// return null.
        /// </summary>
        private FindData GetFileData()
        {
            SafeFindHandle findHandle = null;
            try
            {
                var findData = new FindData();
                findHandle = SafeNativeMethods.FindFirstFile(Path, findData);
                return findData;
            }
            catch
            {
                // ignored
            }
            finally
            {
                findHandle?.Close();
            }
            return null;
        }
    }
}
