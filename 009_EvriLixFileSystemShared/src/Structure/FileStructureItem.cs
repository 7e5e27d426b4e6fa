/*
 * Serves as the base for File and Folder: it holds the path, an optional parent and name parts
 * computed lazily from the path. Listing and size are forwarded to FileSystemManagerHelper, while
 * existence and child enumeration are left to subclasses. Name parsing turns ArgumentException
 * into LockerIOException and falls back to splitting at the last backslash when the path is too
 * long. The date getters return null on failure or for dates not later than the UNIX_EPOCH
 * constant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvriLix.Data.Defaults;
using ZetaLongPaths;

namespace EvriLix.FileSystem.Shared.Structure
{
    public abstract class FileStructureItem
    {
        /// <summary>
        /// Parsing happens on first access, so a bad path throws there rather than in the
        /// constructor; Lazy with a factory caches the exception and rethrows it on later reads.
        /// </summary>
        private readonly Lazy<string> _name;
        private readonly Lazy<string> _nameWithoutExtension;
        private readonly Lazy<string> _extension;

        public string Name => _name.Value;
        public string NameWithoutExtension => _nameWithoutExtension.Value;
        public string Extension => _extension.Value;
        public string Path { get; }
        public FileStructureItem Parent { get; }
        public bool HasParent { get; }

        /// <summary>
        /// Any subclass other than File counts as a container.
        /// </summary>
        public virtual bool IsContainer => !(this is File);

        protected FileStructureItem(string path, FileStructureItem parent)
        {
            Path = path;
            Parent = parent;
            HasParent = Parent != null;
            _name = new Lazy<string>(() => GetNameFromPath(Path));
            _nameWithoutExtension = new Lazy<string>(() => GetNameWithoutExtensionFromPath(Path));
            _extension = new Lazy<string>(() => GetExtensionFromPath(Path));
        }

        public virtual async Task<IZlpFileSystemInfo[]> GetContentAsync(SearchOption option)
        {
            return await FileSystemManagerHelper.GetContentAsync(this, option);
        }

        public virtual IZlpFileSystemInfo[] GetContent(SearchOption option)
        {
            return FileSystemManagerHelper.GetContent(this, option);
        }

        /// <summary>
        /// Returns 0 when the item is missing or the size lookup fails.
        /// </summary>
        public virtual long GetItemSize()
        {
            return FileSystemManagerHelper.GetFileSize(this);
        }

        public abstract bool Exists();

        public abstract IEnumerable<FileStructureItem> Contents();

        private static string GetExtensionFromPath(string path)
        {
            try
            {
                return SystemBase.IO.GetExtension(path);
            }
            catch(ArgumentException ex)
            {
                throw new LockerIOException(ex);
            }
        }

        private static string GetNameFromPath(string path)
        {
            try
            {
                return SystemBase.IO.GetFullFileName(path);
            }
            catch(ArgumentException ex)
            {
                throw new LockerIOException(ex);
            }
            catch(PathTooLongException)
            {
                // Fallback example: C:\a\b.txt gives b.txt; if nothing follows the last backslash,
                // the original exception is rethrown.
                string name = GetFileFromPath(path);

                if(string.IsNullOrEmpty(name)) throw;
                return name;
            }
        }

        private static string GetNameWithoutExtensionFromPath(string path)
        {
            try
            {
                return SystemBase.IO.GetFileNameWithoutExtension(path);
            }
            catch(ArgumentException ex)
            {
                throw new LockerIOException(ex);
            }
            catch(PathTooLongException)
            {
                string fileName = GetFileFromPath(path);
                if(string.IsNullOrEmpty(fileName)) throw;

                // b.txt gives b; if stripping leaves nothing, the full file name is kept.
                string strippedName = StripExtension(fileName);
                return string.IsNullOrEmpty(strippedName) ? fileName : strippedName;
            }
        }

        private static string GetFileFromPath(string path)
        {
            // A null or empty path is returned as it is.
            if(string.IsNullOrEmpty(path)) return path;

            int index = path.LastIndexOf('\\');
            switch(index)
            {
                case -1:
                    return path;
                case var _ when index == path.Length:
                    return string.Empty;
                default:
                    // A trailing backslash, as in C:\a\, gives Substring(5), which is empty, so
                    // callers rethrow.
                    return path.Substring(index + 1);
            }
        }

        /// <summary>
        /// Only the last dot is removed, so a.tar.gz becomes a.tar, and a leading dot as in .env
        /// leaves the name unchanged.
        /// </summary>
        private static string StripExtension(string name)
        {
            if(string.IsNullOrEmpty(name)) return name;
            int index = name.LastIndexOf('.');
            switch(index)
            {
                case -1:
                    return name;
                case var _ when index == 0:
                    return name;
                case var _ when index == name.Length:
                    return name;
                default:
                    return name.Substring(0, index);
            }
        }

        /// <summary>
        /// For subclasses that need the path to exist; the message includes the path.
        /// </summary>
        protected void ThrowIfNotExists()
        {
            if(!Exists()) throw new LockerIOException("Path " + Path + " does not exists.");
        }

        public DateTime? GetFileModifiedDate()
        {
            try
            {
                var date = SystemBase.IO.GetFileModifiedDate(Path);
                // A date equal to or earlier than the epoch constant is reported as null, as is
                // any read failure.
                return date > Constants.UNIX_EPOCH ? date : null;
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
                var date = SystemBase.IO.GetFileCreationDate(Path);
                return date > Constants.UNIX_EPOCH ? date : null;
            }
            catch
            {
                return null;
            }
        }
    }
}
